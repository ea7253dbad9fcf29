/*
 * Drives an Image's fill amount from a 0–1 fill rate. The rate is mapped into a configured range
 * and, unless the caller asks for an instant change, animated by a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FillingImage : ModernBehaviour
{
	[SerializeField, Range(0f, 1f), Tooltip("Initial fill value, that would be set on 0% fill rate")]
	private float StartPercent;

	[SerializeField, Range(0f, 1f), Tooltip("Minimum fill value, from which the filling starts")]
	private float MinimumPercent;

	[SerializeField, Range(0f, 1f), Tooltip("Maximum fill value, where filling stops")]
	private float MaximumPercent = 1f;

	[SerializeField, Range(0f, 1f), Tooltip("Final fill value, that would be set on 100% fill rate")]
	private float EndPercent = 1f;

	[SerializeField, Tooltip("Time it takes to fill full circle")]
	private float FillTime = 1f;

	[SerializeField]
	private EaseType Ease;

	/// <summary>
	/// Holds the running fill animation so the next update can stop it.
	/// </summary>
	private IEnumerator FillRoutine;
	private Image Image;
	private float Delta;
	/// <summary>
	/// The logical fill rate in 0–1, not the Image's displayed fillAmount.
	/// </summary>
	private float CurrentFill;

	public float GetFill()
	{
			return CurrentFill;
	}

	public void SetFill(float value, bool instantly = false)
	{
			CurrentFill = Mathf.Clamp01(value);
			UpdateImage(instantly);
	}
	private void Awake()
	{
			// Computed once, so changing the minimum or maximum after Awake has no effect on the
			// mapping.
			Delta = MaximumPercent - MinimumPercent;
			Image = GetComponent<Image>();
			CurrentFill = 0;
	}

	private void UpdateImage(bool instantly)
	{
			var realValue = GetRealFillValue(CurrentFill);

			// Only one fill animation runs at a time; a new value replaces the old target.
			if (FillRoutine != null) //If already filling, cancel the process
			{
					StopCoroutine(FillRoutine);
					FillRoutine = null;
			}

			if (instantly)
			{
					Image.fillAmount = realValue;
			}
			else
			{
					// Duration scales with the distance to cover, e.g. moving from 0.2 to 0.5 with
					// FillTime 2 takes 0.6 seconds.
					var time = Mathf.Abs(realValue - Image.fillAmount) * FillTime;

					FillRoutine = Image.FillTo(realValue, time, Ease);
					StartCoroutine(FillRoutine);
			}
	}

	public float GetRealFillValue(float fill)
	{
			// The exact ends use their own values, e.g. with minimum 0.2 and maximum 0.8 a rate of
			// 0.5 gives 0.2 + 0.6·0.5 = 0.5, while a rate of 0 gives StartPercent.
			if (fill <= 0)
			{
					fill = StartPercent;
			}
			else if (fill >= 1)
			{
					fill = EndPercent;
			}
			else
			{
					fill = MinimumPercent + Delta * fill;
			}

			return fill;
	}
}
