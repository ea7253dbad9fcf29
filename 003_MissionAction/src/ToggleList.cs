/*
 * Steps through a closed integer range with previous and next buttons, wrapping at both ends. It
 * shows the current value either as a localization tag made of BaseTag plus the number or as an
 * entry from a custom text list. Every change goes through SetValue, which wraps the value,
 * updates the label and raises OnValueChanged, and changing either bound re-applies the current
 * value against the new range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToggleList : MonoBehaviour
{
	[System.Serializable]
	public class ValueChangedEvent : UnityEngine.Events.UnityEvent<int>
	{ }

	public ValueChangedEvent OnValueChanged;

	[SerializeField]
	private GUILocalizeText TextField;

	[SerializeField]
	private bool UseCustomText;

	[SerializeField]
	private string BaseTag = string.Empty;

	[Space(5)]
	[SerializeField]
	private Button ButtonPrev;
	[SerializeField]
	private Button ButtonNext;

	[Space(10)]
	[SerializeField]
	private int FirstValue = 0;
	[SerializeField]
	private int LastValue = 1;

	[SerializeField]
	private int DefaultValue;
	[Space(5)]
	[SerializeField]
	private bool InitWithDefaultValueOnAwake = true;

	private List<string> CustomTextsList;
	/// <summary>
	/// Starts at -1 so the first SetValue usually counts as a change.
	/// </summary>
	int CurrentValue = -1;

	void Awake()
	{
		// force makes the label update and the event fire even when the default equals the current
		// value.
		if (InitWithDefaultValueOnAwake)
			SetValue(DefaultValue, true);
	}

	void OnEnable()
	{
		// Listeners are added on enable and removed on disable, so enabling the object again never
		// registers a handler twice.
		if (ButtonPrev)
			ButtonPrev.onClick.AddListener(PrevPressed);
		if (ButtonNext)
			ButtonNext.onClick.AddListener(NextPressed);
	}

	void OnDisable()
	{
		if (ButtonPrev)
			ButtonPrev.onClick.RemoveListener(PrevPressed);
		if (ButtonNext)
			ButtonNext.onClick.RemoveListener(NextPressed);
	}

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
		// For example, with FirstValue 0 and LastValue 2, len is 3, so -1 becomes 2 and 3 becomes
		// 0.
		int len = LastValue - FirstValue + 1;
		if (len > 1)
		{
			// Raising the value to at least FirstValue before the modulo keeps the result in
			// range, since C# % keeps the sign of the dividend.
			while (newValue < FirstValue)
			{
				newValue += len;
			}
			newValue = ((newValue - FirstValue) % len + FirstValue);
		}
		else if (len == 1)
		{
			newValue = FirstValue;
		}
		else
		{
			// An empty or inverted range, where LastValue is below FirstValue, is logged and
			// leaves CurrentValue unchanged.
			Debug.LogError("Can't change value on " + transform.name + 
				", first/last values are wrong: " + FirstValue + "/" + LastValue);
			return;
		}

		if (CurrentValue != newValue || force)
		{
			CurrentValue = newValue;
			if (TextField)
			{
				if (UseCustomText)
				{
					// Custom texts are indexed by the value itself, so they need FirstValue 0 and
					// a list that covers the whole range, as SetCustomTexts arranges.
					string str = CustomTextsList[CurrentValue];
					TextField.SetTextPlain(str);
				}
				else
				{
					TextField.SetTag(BaseTag + CurrentValue);
				}
			}

			OnValueChanged.Invoke(CurrentValue);
		}
	}

	public void SetFirstValue(int firstValue)
	{
		FirstValue = firstValue;
		SetValue(CurrentValue);
	}

	public void SetLastValue(int lastValue)
	{
		LastValue = lastValue;
		SetValue(CurrentValue);
	}

	/// <summary>
	/// An empty list gives LastValue -1, which SetValue rejects as an invalid range.
	/// </summary>
	public void SetCustomTexts(List<string> texts)
	{
		CustomTextsList = texts;
		// The list is stored before the bounds change, because SetLastValue re-applies the value
		// and reads it. FirstValue is assigned directly, so the value is re-wrapped only once,
		// against the new range.
		FirstValue = 0;
		SetLastValue(texts.Count - 1);
	}
}
