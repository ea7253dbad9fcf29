/*
 * Cycles an integer through the inclusive range FirstValue..LastValue with Prev and Next buttons,
 * wrapping at both ends. SetValue is the path for every change: it folds the requested value into
 * range and shows it, either as a localization tag built from BaseTag or as an entry of a custom
 * text list. It then raises OnValueChanged. Changing either bound re-folds the current value.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CombatHelicopters.GUI
{
  /// <summary>
  /// Компонент, симитирующий переключение элементов списка со сквозным циклом
  /// </summary>
  public class ToggleList : MonoBehaviour
  {
    [Serializable]
    public class ValueChangedEvent : UnityEvent<int>
    { }
    public ValueChangedEvent OnValueChanged;

    [SerializeField]
    private EnhancedUILocalizedText TextField;
    [SerializeField]
    private string BaseTag = "";
    [SerializeField]
    private bool UseCustomText;
    [SerializeField]
    private int LastValue = 1;
    [Space(5)]
    [SerializeField]
    private bool InitWithDefaultValueOnAwake = true;
    [Space(5)]
    [SerializeField]
    private Button ButtonPrev;
    [SerializeField]
    private Button ButtonNext;

    [Space(10)]
    [SerializeField]
    private int FirstValue;
    [SerializeField]
    private int DefaultValue;

    private int CurrentValue = -1;
    private List<string> CustomTextsList;

    private void Awake()
    {
      if (InitWithDefaultValueOnAwake)
      {
        SetValue(DefaultValue, force: true);
      }
    }

    private void OnEnable()
    {
      // Listeners are added here and removed in OnDisable, so each enable cycle leaves one handler
      // per button.
      if (ButtonPrev)
      {
        ButtonPrev.onClick.AddListener(PrevPressed);
      }

      if (ButtonNext)
      {
        ButtonNext.onClick.AddListener(NextPressed);
      }
    }

    private void OnDisable()
    {
      if (ButtonPrev)
      {
        ButtonPrev.onClick.RemoveListener(PrevPressed);
      }

      if (ButtonNext)
      {
        ButtonNext.onClick.RemoveListener(NextPressed);
      }
    }

    /// <summary>
    /// Prev lowers the value and Next raises it; both wrap through SetValue.
    /// </summary>
    private void PrevPressed()
    {
      SetValue(CurrentValue - 1);
    }

    private void NextPressed()
    {
      SetValue(CurrentValue + 1);
    }

    public void SetValue(int newValue, bool force = false)
    {
      // For example, FirstValue 1 and LastValue 5 give five values: 0 becomes 5 through the loop,
      // and 6 becomes (6-1)%5+1 = 1. A reversed range logs an error and leaves the value
      // unchanged.
      int setupValues = LastValue - FirstValue + 1;
      if (setupValues > 1)
      {
        while (newValue < FirstValue)
        {
          newValue += setupValues;
        }

        newValue = ((newValue - FirstValue) % setupValues) + FirstValue;
      }
      else if (setupValues == 1)
      {
        newValue = FirstValue;
      }
      else
      {
        Debug.LogError($"Can't change value on {transform.name}, first/last values are wrong: {FirstValue}/{LastValue}");
        return;
      }

      // force re-applies the text and raises the event even when the folded value equals
      // CurrentValue.
      if (CurrentValue != newValue || force)
      {
        CurrentValue = newValue;

        if (TextField)
        {
          if (UseCustomText)
          {
            // Custom texts are indexed by the value itself, so the list needs an entry for every
            // value in range; SetCustomTexts sets FirstValue to 0 for this reason.
            string text = CustomTextsList[CurrentValue];
            TextField.SetTextPlain(text);
          }
          else
          {
            TextField.SetTag($"{BaseTag}{CurrentValue}");
          }
        }
        OnValueChanged.Invoke(CurrentValue);
      }
    }

    public void SetFirstValue(int firstValue)
    {
      FirstValue = firstValue;
      // Re-folds the current value into the new range; a never-set -1 with range 0..3 becomes 3.
      SetValue(CurrentValue);
    }

    public void SetLastValue(int lastValue)
    {
      LastValue = lastValue;
      SetValue(CurrentValue);
    }

    public void SetCustomTexts(List<string> texts)
    {
      CustomTextsList = texts;
      // FirstValue is assigned directly, so CurrentValue is re-wrapped only once, against the
      // new range.
      FirstValue = 0;
      // Three texts give the range 0..2. An empty list gives LastValue -1, which SetValue reports
      // as an error.
      SetLastValue(texts.Count - 1);
    }
  }
}
