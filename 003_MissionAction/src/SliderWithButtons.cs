/*
 * Wraps a Slider with arrow buttons that step it by ButtonDelta, and forwards value changes as a
 * float event. Start sets the optional min and max labels once, rounding them when RoundValue is
 * set, so later range changes do not update them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SliderWithButtons : GuiBehaviour
{
    public ValueChangedEvent OnValueChanged;

    [SerializeField] private Slider   Slider;

    [Header("Текст крайних значений (опционально)")]
    [SerializeField] private Text     MinValueText;
    [SerializeField] private Text     MaxValueText;

    [SerializeField] private float    ButtonDelta = 1;

    [SerializeField] private bool     RoundValue  = true;

    [SerializeField] private string   CornerValuesTextSuffix = string.Empty;

    private void Start()
    {
        if (MinValueText != null)
        {
            MinValueText.text = (RoundValue) ? Mathf.RoundToInt(Slider.minValue) + CornerValuesTextSuffix : Slider.minValue + CornerValuesTextSuffix;
        }

        if (MaxValueText != null)
        {
            MaxValueText.text = (RoundValue) ? Mathf.RoundToInt(Slider.maxValue) + CornerValuesTextSuffix : Slider.maxValue + CornerValuesTextSuffix;
        }
    }

    public void SetValue(float value)
    {
        Slider.value = value;
    }

    //***обработка событий для кнопок-стрелочек
    public void ButtonLeftClicked()
    {
        // The Slider clamps the assigned value to its range, so stepping past either end stops at
        // min or max.
        Slider.value -= ButtonDelta;
    }

    public void ButtonRightClicked()
    {
        Slider.value += ButtonDelta;
    }

    public void SliderValueChanged()
    {
        // Takes no argument and reads Slider.value, so it can be hooked to any parameterless
        // callback.
        var value = Slider.value;
        OnValueChanged.Invoke(value);
    }

    [System.Serializable]
    public class ValueChangedEvent : UnityEvent<float> { }
}
