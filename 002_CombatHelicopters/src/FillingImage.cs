/*
 * Drives an Image's fillAmount from a logical fill in 0..1. Exactly 0 maps to StartPercent, 1 or
 * more maps to EndPercent, and values in between map linearly from MinimumPercent to
 * MaximumPercent. SetFill clamps and stores the value, stops any running animation, then either
 * sets the image at once or starts a FillTo coroutine. Awake must run before SetFill, because it
 * caches the Image and the span from minimum to maximum.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HeliborneCommon.Utils.Extensions.Motion;

[RequireComponent(typeof(Image))]
public sealed class FillingImage : ModernBehaviour
{
	#region Fields

	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Initial fill value, that would be set on 0% fill rate")]
	private float StartPercent;
	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Minimum fill value, from which the filling starts")]
	private float MinimumPercent;
	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Maximum fill value, where filling stops")]
	private float MaximumPercent = 1f;
	[SerializeField]
	[Range(0f, 1f)]
	[Tooltip("Final fill value, that would be set on 100% fill rate")]
	private float EndPercent = 1f;

	[Space]

	[SerializeField]
	[Tooltip("Time it takes to fill full circle")]
	private float FillTime = 1f;

	[SerializeField]
	private EaseType Ease;

	private IEnumerator _fillRoutine;
	private Image _image;

	private float _delta;

	private float _currentFill;

	#endregion

	#region Methods

	public float GetFill()
	{
		// Returns the clamped logical value, not the image's fillAmount.
		return _currentFill;
	}

	public void SetFill(float value, bool instantly = false)
	{
		_currentFill = Mathf.Clamp01(value);
		UpdateImage(instantly);
	}

	#endregion

	#region Engine methods

	void Awake()
	{
		// Cached once here, so later changes to MinimumPercent or MaximumPercent take effect only
		// after the next Awake.
		_delta = MaximumPercent - MinimumPercent;
		_image = GetComponent<Image>();
		_currentFill = 0f;
	}

	#endregion

	#region Private methods

	private void UpdateImage(bool instantly)
	{
		float imageFill = GetRealFillValue(_currentFill);

		if (_fillRoutine != null)
		{
			StopCoroutine(_fillRoutine);
			_fillRoutine = null;
		}

		if (instantly)
		{
			_image.fillAmount = imageFill;
		}
		else
		{
			// Duration scales with distance: moving fillAmount from 0.2 to 0.7 with FillTime 1
			// takes 0.5 seconds.
			float fillTime = Mathf.Abs(imageFill - _image.fillAmount) * FillTime;
			_fillRoutine = _image.FillTo(imageFill, fillTime, Ease, null, true);
			StartCoroutine(_fillRoutine);
		}
	}

	private float GetRealFillValue(float fill)
	{
		// With Min 0.2 and Max 0.8, a fill of 0.25 gives 0.2 + 0.6 * 0.25 = 0.35, while exactly 0
		// and 1 jump to StartPercent and EndPercent.
		if (fill <= 0f)
		{
			fill = StartPercent;
		}
		else if (fill >= 1f)
		{
			fill = EndPercent;
		}
		else
		{
			fill = MinimumPercent + _delta * fill;
		}

		return fill;
	}

	#endregion

	#region Editor methods

	/// <summary>
	/// Editor helpers copy the current fillAmount into the field, calling GetComponent because
	/// _image may not be cached outside play mode.
	/// </summary>
	public void SetStartPercent()
	{
		StartPercent = GetComponent<Image>().fillAmount;
	}

	public void SetMinimumPercent()
	{
		MinimumPercent = GetComponent<Image>().fillAmount;
	}

	public void SetMaximumPercent()
	{
		MaximumPercent = GetComponent<Image>().fillAmount;
	}

	public void SetEndPercent()
	{
		EndPercent = GetComponent<Image>().fillAmount;
	}

	#endregion
}
