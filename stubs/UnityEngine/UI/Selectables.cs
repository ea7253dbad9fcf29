// Stand-in for the Unity engine (UnityEngine.UI controls): each control holds its value and raises its event when the value is set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool isOn_;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => isOn_;
            set
            {
                if (isOn_ == value) return;
                isOn_ = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float minValue_, maxValue_ = 1f, value_;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => minValue_; set { minValue_ = value; this.value = value_; } }
        public float maxValue { get => maxValue_; set { maxValue_ = value; this.value = value_; } }

        public virtual float value
        {
            get => value_;
            set
            {
                var v = Mathf.Clamp(value, Mathf.Min(minValue_, maxValue_), Mathf.Max(minValue_, maxValue_));
                if (value_ == v) return;
                value_ = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        private float value_, size_ = 0.2f;
        private int numberOfSteps_;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get => size_; set => size_ = Mathf.Clamp01(value); }
        public int numberOfSteps { get => numberOfSteps_; set { numberOfSteps_ = value; this.value = value_; } }

        // With more than one step the value snaps to the nearest step.
        public float value
        {
            get => numberOfSteps_ > 1 ? Mathf.Round(value_ * (numberOfSteps_ - 1)) / (numberOfSteps_ - 1) : value_;
            set
            {
                var before = this.value;
                value_ = Mathf.Clamp01(value);
                if (this.value != before) onValueChanged.Invoke(this.value);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        private Vector2 normalizedPosition_;

        public RectTransform content;

        public Vector2 normalizedPosition
        {
            get => normalizedPosition_;
            // Only the clamped number is kept in this stub; Unity also moves the content to match.
            set => normalizedPosition_ = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
        }

        public float horizontalNormalizedPosition { get => normalizedPosition_.x; set => normalizedPosition = new Vector2(value, normalizedPosition_.y); }
        public float verticalNormalizedPosition { get => normalizedPosition_.y; set => normalizedPosition = new Vector2(normalizedPosition_.x, value); }

        // Nothing is dragged in the stand-in: no pointer input reaches it.
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        private int value_;
        private List<OptionData> options = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => value_;
            set
            {
                var v = Math.Max(0, Math.Min(value, options.Count - 1));
                if (value_ == v) return;
                value_ = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); }
        public void ClearOptions() { options.Clear(); value_ = 0; }

        // No caption is drawn in the stand-in.
        public void RefreshShownValue() { }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        private string text_ = "";
        private bool focused;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get => text_;
            set
            {
                var v = value ?? "";
                if (text_ == v) return;
                text_ = v;
                onValueChanged.Invoke(v);
            }
        }

        public bool isFocused => focused;

        /// <summary>
        /// Focus is taken at once here, unlike Unity, where isFocused turns true only on a later
        /// frame.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && interactable) focused = true; }

        // Leaving the field ends the edit, as in the engine.
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(text_);
        }

        // No caret is kept: nothing is typed into the stand-in.
        public void MoveTextStart(bool shift) { }

        public override void Select() { base.Select(); ActivateInputField(); }
    }
}
