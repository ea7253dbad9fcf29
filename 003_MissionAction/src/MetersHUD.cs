/*
 * Drives the local helicopter's flight instruments each frame: speed, altitude and radio altitude,
 * the tangage scale, the slope indicator, the heading tape, the current gun name and, under
 * advanced control, the collective. Update reads helicopter data through IngameHUD, applies the
 * unit choices from GameSettings and hands the values to the per-panel methods. Awake wraps each
 * panel root in VisualElements bound to a transparency setting, and OnDestroy unbinds the same
 * pairs. SetViewParameters, called from outside, hides panels for special views and fills the zoom
 * labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Helicopters;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Client;

public class MetersHUD : GUIBehaviour
{
	[Header("Спидометр")]
	[SerializeField]
	private GameObject SpeedometerRoot = null;

	[SerializeField]
	private Text SpeedometerReading = null;

	[SerializeField]
	private Slider SpeedometerSlider = null;

	/// <summary>
	/// Factors from metres per second: SpeedFactor, the default, equals the km/h factor; 1.9438
	/// gives knots, 2.2369 miles per hour; 3.2808 turns metres into feet.
	/// </summary>
	private static readonly float SpeedFactor = 3.6f;
	private static readonly float SpeedMStoKMH = 3.6f;
	private static readonly float SpeedMStoMPH = 2.2369f;
	private static readonly float SpeedMStoKnot = 1.9438f;
	private static readonly float AltitudeMtoFeet = 3.2808f;

	[Header("Альтиметр")]
	[SerializeField]
	private GameObject AltimeterRoot = null;

	[SerializeField]
	private Text AltimeterReading = null;

	[SerializeField]
	private Slider AltimeterSlider = null;

	[SerializeField]
	private Text RadioAltimeterReading = null;

	[SerializeField]
	private Slider RadioAltimeterSlider = null;

	[Header("Крен")]
	[SerializeField]
	private GameObject AngleOfListRoot = null;

	[SerializeField]
	private RectTransform SlopeTopImage = null;

	[Header("Тагшаж")]
	[SerializeField]
	private GameObject TangageRoot = null;

	[SerializeField]
	private float MinimumTangageAngle = -40;

	[SerializeField]
	private float MaximumTangageAngle = 40;

	[SerializeField]
	private RectTransform TangageParent = null;

	[SerializeField]
	private RectTransform TangageImage = null;

	[Header("Азимут")]
	[SerializeField]
	private GameObject CourseRoot = null;

	[SerializeField]
	private RectTransform AzimuthImage = null;

	[SerializeField]
	private Text[] AzimuthTexts = null;
	/// <summary>
	/// Cached in Awake and indexed in step with AzimuthTexts, so both arrays have the same length.
	/// </summary>
	private RectTransform[] AzimuthTextTransforms = null;

	/// <summary>
	/// DegreesInImage is how many degrees the heading image width spans, which sets units per
	/// degree; RepeatingDegrees spaces the heading labels.
	/// </summary>
	[SerializeField]
	private int DegreesInImage = 120;

	[SerializeField]
	private int RepeatingDegrees = 20;

	[Header("Инфа по оружию")]
	[SerializeField]
	private GameObject ZeroingRoot = null;

	[SerializeField]
	private Text ZeroingGunName = null;

	[SerializeField]
	private GameObject ZeroingZoomRoot = null;

	[SerializeField]
	private Text ZeroingZoom1 = null;

	[SerializeField]
	private GameObject ZeroingZoom1Selected = null;

	[SerializeField]
	private Text ZeroingZoom2 = null;

	[SerializeField]
	private GameObject ZeroingZoom2Selected = null;

	[Header("Общий шаг винта (только для мудреного)")]
	[SerializeField]
	private GameObject CollectiveRoot = null;

	[SerializeField]
	private Slider CollectiveSlider = null;

	private VisualElements TangageVisualElements;
	private VisualElements AngleOfListVisualElements;
	private VisualElements CourseVisualElements;
	private VisualElements SpeedVisualElements;
	private VisualElements HeightVisualElements;
	private VisualElements ZeroingVisualElements;
	private VisualElements CollectiveVisualElements;

	/// <summary>
	/// int.MinValue makes the first frame write the text; after that text is rewritten only when
	/// the rounded value changes.
	/// </summary>
	private int LastSpeedValue = int.MinValue;
	private int LastHeightValue = int.MinValue;
	private int LastRadioHeightValue = int.MinValue;

	private void Awake()
	{
		int transformsCount = AzimuthTexts.Length;
		AzimuthTextTransforms = new RectTransform[transformsCount];
		for (int i = 0; i < transformsCount; i++)
			AzimuthTextTransforms[i] = AzimuthTexts[i].GetComponent<RectTransform>();

		// Speed, altitude, zeroing and collective share one transparency setting; tangage, angle
		// of list and course each have their own.
		InitInterface(out TangageVisualElements, TangageRoot, GameSettings.InterfaceTangageTransparency);
		InitInterface(out AngleOfListVisualElements, AngleOfListRoot, GameSettings.InterfaceAngleOfListTransparency);
		InitInterface(out CourseVisualElements, CourseRoot, GameSettings.InterfaceCourseTransparency);
		InitInterface(out SpeedVisualElements, SpeedometerRoot, GameSettings.InterfaceSpeedAndHeightTransparency);
		InitInterface(out HeightVisualElements, AltimeterRoot, GameSettings.InterfaceSpeedAndHeightTransparency);
		InitInterface(out ZeroingVisualElements, ZeroingRoot, GameSettings.InterfaceSpeedAndHeightTransparency);
		InitInterface(out CollectiveVisualElements, CollectiveRoot, GameSettings.InterfaceSpeedAndHeightTransparency);
	}

	private void Update()
	{
		// общие действия
		var HUD = IngameHUD.Ref;
		// With no HUD or no local helicopter nothing updates, and the instruments keep their last
		// values.
		var helicopter = (HUD != null) ? HUD.LocalHelicopter : null;
		if (helicopter == null)
			return;
		var parameters = helicopter.GetHeliData();

		// панель скорости
		float calculatedSpeed = SpeedFactor * parameters.position.GetForwardSpeed();
		// SpeedometerUnits 1 selects knots and 2 miles per hour; any other value keeps the default
		// factor.
		if (GameSettings.SpeedometerUnits == 1)
			calculatedSpeed = SpeedMStoKnot * parameters.position.GetForwardSpeed();
		if (GameSettings.SpeedometerUnits == 2)
			calculatedSpeed = SpeedMStoMPH * parameters.position.GetForwardSpeed();

		UpdateSpeedPanel(calculatedSpeed);

		// панель высоты
		float height = parameters.position.position.y;
		float radioHeight = parameters.position.radioHeight;

		// AltimeterUnits 1 converts both readings to feet; any other value leaves them unscaled.
		if (GameSettings.AltimeterUnits == 1)
		{
			height = AltitudeMtoFeet * parameters.position.position.y;
			radioHeight = AltitudeMtoFeet * parameters.position.radioHeight;
		}

		UpdateHeightPanel(height, radioHeight);

		// тагшаж
		UpdateTangage(parameters.position.currentTangage);

		//// крен
		UpdateSlope(parameters.position.direction.z);

		//// азимут
		UpdateAzimuth(parameters.position.direction.y);

		//// инфа по стволу
		UpdateZeroing(helicopter.GetCurrentGunShortNameWithCaliberLocalized());

		//// инфа по общему шагу
		UpdateCollective(GameSettings.IsAdvancedControl, helicopter.GetHeliData().control.collective);
	}

	private void OnDestroy()
	{
		// Must mirror the pairs registered in Awake, so each VisualElements detaches from the
		// setting it listened to.
		ClearInterface(TangageVisualElements, GameSettings.InterfaceTangageTransparency);
		ClearInterface(AngleOfListVisualElements, GameSettings.InterfaceAngleOfListTransparency);
		ClearInterface(CourseVisualElements, GameSettings.InterfaceCourseTransparency);
		ClearInterface(SpeedVisualElements, GameSettings.InterfaceSpeedAndHeightTransparency);
		ClearInterface(HeightVisualElements, GameSettings.InterfaceSpeedAndHeightTransparency);
		ClearInterface(ZeroingVisualElements, GameSettings.InterfaceSpeedAndHeightTransparency);
		ClearInterface(CollectiveVisualElements, GameSettings.InterfaceSpeedAndHeightTransparency);
	}

	public void SetViewParameters(CameraController.ViewMode viewMode, ISpecialViewArmament specialParameters, bool isFarView)
	{
		// гасим стрелки, если есть определенные параметры или просто не надо что-то показывать.
		var visible = !((specialParameters != null) && specialParameters.HideMetersHUDExceptCompass);

		SpeedometerRoot.SetActiveWithTest(visible);
		AltimeterRoot.SetActiveWithTest(visible);
		AngleOfListRoot.SetActiveWithTest(visible);
		TangageRoot.SetActiveWithTest(visible);
		ZeroingRoot.SetActiveWithTest(visible);
		CollectiveRoot.SetActiveWithTest(visible);

		// для навигации визуал настраивается отдельно
		var compassVisible = !((specialParameters != null) && specialParameters.HideCompass);
		CourseRoot.SetActiveWithTest(compassVisible);

		var HUD = IngameHUD.Ref;
		var helicopter = (HUD != null) ? HUD.LocalHelicopter : null;

		if (helicopter != null)
		{
			// Zoom labels show SimpleFOV divided by the view's field of view, rounded to one
			// decimal: 60 over 25 gives "2.4x". Label 1 uses the far FOV, label 2 the close one,
			// and isFarView marks which is active.
			if ((viewMode == CameraController.ViewMode.Cockpit) && helicopter.GetHelicopterInfo().IsCockpitZoomAllowed)
			{
				var helicopterInfo = helicopter.GetHelicopterInfo();
				ZeroingZoomRoot.SetActive(true);
				ZeroingZoom1.text = string.Empty + Math.Round(helicopterInfo.SimpleFOV / helicopterInfo.CockpitFovFar, 1) + "x";
				ZeroingZoom2.text = string.Empty + Math.Round(helicopterInfo.SimpleFOV / helicopterInfo.CockpitFovClose, 1) + "x";

				if (isFarView)
				{
					ZeroingZoom1Selected.SetActive(true);
					ZeroingZoom2Selected.SetActive(false);
				}
				else
				{
					ZeroingZoom1Selected.SetActive(false);
					ZeroingZoom2Selected.SetActive(true);
				}
			}
			else if ((viewMode == CameraController.ViewMode.Special))
			{
				var helicopterInfo = helicopter.GetHelicopterInfo();
				ZeroingZoomRoot.SetActive(true);
				ZeroingZoom1.text = string.Empty + Math.Round(helicopterInfo.SimpleFOV / helicopterInfo.SpecialFovFar, 1) + "x";
				ZeroingZoom2.text = string.Empty + Math.Round(helicopterInfo.SimpleFOV / helicopterInfo.SpecialFovClose, 1) + "x";

				if (isFarView)
				{
					ZeroingZoom1Selected.SetActive(true);
					ZeroingZoom2Selected.SetActive(false);
				}
				else
				{
					ZeroingZoom1Selected.SetActive(false);
					ZeroingZoom2Selected.SetActive(true);
				}
			}
			else
			{
				ZeroingZoomRoot.SetActive(false);
			}
		}
		else
			ZeroingZoomRoot.SetActive(false);
	}

	private void InitInterface(out VisualElements visualElement, GameObject root, Beep<float> transparencyHolder)
	{
		visualElement = new VisualElements(root);
		visualElement.SetListeners(transparencyHolder);
	}

	private void ClearInterface(VisualElements visualElement, Beep<float> transparencyHolder)
	{
		visualElement.RemoveListeners(transparencyHolder);
	}

	private void UpdateSpeedPanel(float speed)
	{
		// Text shows the rounded value while the slider gets the exact one.
		int speedValue = Mathf.RoundToInt(speed);
		if (speedValue != LastSpeedValue)
		{
			SpeedometerReading.text = speedValue.ToString();

			LastSpeedValue = speedValue;
		}

		SpeedometerSlider.value = speed;
	}

	private void UpdateHeightPanel(float height, float radioHeight)
	{
		int positionValue = Mathf.RoundToInt(height);
		if (positionValue != LastHeightValue)
		{
			AltimeterReading.text = positionValue.ToString();

			LastHeightValue = positionValue;
		}

		AltimeterSlider.value = height;

		int radioPositionValue = Mathf.RoundToInt(radioHeight);
		if (radioPositionValue != LastRadioHeightValue)
		{
			RadioAltimeterReading.text = radioPositionValue.ToString();

			LastRadioHeightValue = radioPositionValue;
		}

		RadioAltimeterSlider.value = radioHeight;
	}

	private void UpdateTangage(float angle)
	{
		// Angles above 180 become negative, so 350 turns into -10.
		if (angle > 180.0f)
			angle -= 360.0f;

		// Fraction along the scale: with the default -40..40 range, 0° gives -0.5, 40° gives 0 and
		// -40° gives -1. The image moves by that fraction of its height, less the parent's own
		// offset.
		float anchoredPositionIntervalSize = (MinimumTangageAngle + angle) / (MaximumTangageAngle - MinimumTangageAngle);
		float imageLength = TangageImage.sizeDelta.y;

		TangageImage.anchoredPosition = new Vector2(TangageImage.anchoredPosition.x, anchoredPositionIntervalSize * imageLength - TangageParent.anchoredPosition.y);
	}

	private void UpdateSlope(float angle)
	{
		SlopeTopImage.localRotation = Quaternion.Euler(0f, 0f, angle);
	}

	private void UpdateAzimuth(float azimuth)
	{
		// Units per degree: a 600-wide image spanning 120 degrees gives 5.
		float angleToDistance = AzimuthImage.sizeDelta.x / DegreesInImage;

		// The tape scrolls only within a 20-degree window and jumps back at each multiple of 20.
		// Example: azimuth 137.4 gives remainder 17, actual 17.4 and, at 5 units per degree,
		// offset -87.
		int azimuthModulus = (int)azimuth % 20;
		float azimuthActual = azimuthModulus + (azimuth - (int)azimuth);
		float anchoredPositionX = -angleToDistance * azimuthActual;

		AzimuthImage.anchoredPosition = new Vector2(anchoredPositionX, AzimuthImage.anchoredPosition.y);

		int textsCount = AzimuthTexts.Length;
		// Labels centre on the multiple of 20 at or below the heading, spaced RepeatingDegrees
		// apart, each showing degrees divided by ten. With 7 labels at azimuth 137.4, currentValue
		// is 120 and they read 6, 8, 10, 12, 14, 16, 18. Adding 360 before % 360 wraps the first
		// labels to the 300s near heading 0.
		int currentValue = (int)azimuth - azimuthModulus;
		int halfCount = textsCount / 2;
		float textsIntervalLength = RepeatingDegrees * angleToDistance;
		for (int i = 0; i < textsCount; i++)
		{
			int azimuthText = (currentValue + RepeatingDegrees * (i - halfCount) + 360) % 360;
			int valueDividedByTen = azimuthText / 10;
			AzimuthTexts[i].text = valueDividedByTen.ToString();

			RectTransform textTransform = AzimuthTextTransforms[i];
			// Each label takes the tape's offset, so labels scroll together with the image.
			float anchoredPositionTextX = textsIntervalLength * (i - halfCount) + anchoredPositionX;
			textTransform.anchoredPosition = new Vector2(anchoredPositionTextX, textTransform.anchoredPosition.y);
		}
	}

	private void UpdateZeroing(string gunName)
	{
		ZeroingGunName.text = gunName;
	}

	private void UpdateCollective(bool isShown, float sliderValue)
	{
		// Runs every frame, so this root's visibility follows the advanced-control setting over
		// what SetViewParameters set for it.
		CollectiveRoot.SetActiveWithTest(isShown);

		if (isShown)
		{
			CollectiveSlider.value = sliderValue;
		}
	}
}
