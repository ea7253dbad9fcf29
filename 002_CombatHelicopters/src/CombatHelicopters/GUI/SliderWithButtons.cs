/*
 * Wraps a Unity Slider with step buttons and optional end labels. Start writes the slider's
 * minimum and maximum into the two labels. The button methods move the value by ButtonDelta, and
 * SliderValueChanged re-publishes the current value as a float through OnValueChanged.
 */
using System;

using UnityEngine;
using GUIBehaviour = CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour.GUIBehaviour;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CombatHelicopters.GUI
{
  public class SliderWithButtons : GUIBehaviour
  {
    [Serializable]
    public class ValueChangedEvent : UnityEvent<float>
    { }
    public ValueChangedEvent OnValueChanged;

    [SerializeField] private float ButtonDelta = 1;
    [SerializeField] private bool RoundValue = true;

    [SerializeField] private Slider Slider;

    [Header("Текст крайних значений (опционально)")]
    [SerializeField] private Text MinValueText;
    [SerializeField] private Text MaxValueText;
    [SerializeField] private string CornerValuesTextSuffix = "";

    private void Start()
    {
      if (MinValueText != null)
      {
        // With RoundValue, a minimum of 0.6 and a suffix of "%" shows "1%"; without RoundValue the
        // float text is used as is.
        MinValueText.text = (RoundValue ? Mathf.RoundToInt(Slider.minValue) : Slider.minValue) +
            CornerValuesTextSuffix;
      }

      if (MaxValueText != null)
      {
        MaxValueText.text = (RoundValue ? Mathf.RoundToInt(Slider.maxValue) : Slider.maxValue) +
            CornerValuesTextSuffix;
      }
    }

    public void SetValue(float value)
    {
      Slider.value = value;
    }

    public void ButtonLeftClicked()
    {
      // Slider clamps its value to its own min and max, so repeated clicks stop at the ends.
      Slider.value -= ButtonDelta;
    }

    public void ButtonRightClicked()
    {
      Slider.value += ButtonDelta;
    }

    public void SliderValueChanged()
    {
      float newValue = Slider.value;
      OnValueChanged.Invoke(newValue);
    }
  }
}
