// Stand-in for the Unity engine (UnityEngine.UI controls): each control holds its value and raises its event when the value is set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private bool interactable_ = true;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public bool interactable { get => interactable_; set => interactable_ = value; }

        public virtual bool IsInteractable()
        {
            if (!interactable_) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        private void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool isOn_;

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;

        public bool isOn { get => isOn_; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (isOn_ == value) return;
            isOn_ = value;
            if (notify) onValueChanged.Invoke(value);
        }

        private void Flip()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float minValue_, maxValue_ = 1f, value_;
        private bool wholeNumbers_;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => minValue_; set { minValue_ = value; Set(value_, true); } }
        public float maxValue { get => maxValue_; set { maxValue_ = value; Set(value_, true); } }
        public bool wholeNumbers { get => wholeNumbers_; set { wholeNumbers_ = value; Set(value_, true); } }
        public virtual float value { get => wholeNumbers_ ? Mathf.Round(value_) : value_; set => Set(value, true); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue_, maxValue_) ? 0f : Mathf.InverseLerp(minValue_, maxValue_, value);
            set => this.value = Mathf.Lerp(minValue_, maxValue_, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            var v = Mathf.Clamp(input, Mathf.Min(minValue_, maxValue_), Mathf.Max(minValue_, maxValue_));
            if (wholeNumbers_) v = Mathf.Round(v);
            if (value_ == v) return;
            value_ = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        private float value_, size_ = 0.2f;
        private int numberOfSteps_;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get => size_; set => size_ = Mathf.Clamp01(value); }
        public int numberOfSteps { get => numberOfSteps_; set { numberOfSteps_ = value; Set(value_); } }

        public float value
        {
            get
            {
                if (numberOfSteps_ <= 1) return value_;
                return Mathf.Round(value_ * (numberOfSteps_ - 1)) / (numberOfSteps_ - 1);
            }
            set => Set(value);
        }

        private void Set(float input)
        {
            var before = value;
            value_ = Mathf.Clamp01(input);
            if (value != before) onValueChanged.Invoke(value);
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 normalizedPosition_;

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => normalizedPosition_;
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == normalizedPosition_) return;
                normalizedPosition_ = v;
                onValueChanged.Invoke(v);
            }
        }

        public float horizontalNormalizedPosition { get => normalizedPosition_.x; set => normalizedPosition = new Vector2(value, normalizedPosition_.y); }
        public float verticalNormalizedPosition { get => normalizedPosition_.y; set => normalizedPosition = new Vector2(normalizedPosition_.x, value); }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        private List<OptionData> options_ = new List<OptionData>();
        private int value_;

        public Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get => options_; set { options_ = value; RefreshShownValue(); } }

        public int value { get => value_; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            var v = Mathf.Clamp(input, 0, options_.Count - 1);
            if (v < 0) v = 0;
            if (value_ == v) return;
            value_ = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }

        public void AddOptions(List<OptionData> options) { options_.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) options_.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) options_.Add(new OptionData(null, s)); RefreshShownValue(); }
        public void ClearOptions() { options_.Clear(); value_ = 0; RefreshShownValue(); }

        public void RefreshShownValue()
        {
            var shown = value_ >= 0 && value_ < options_.Count ? options_[value_] : null;
            if (captionText != null) captionText.text = shown?.text ?? "";
            if (captionImage != null) captionImage.sprite = shown?.image;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        private string text_ = "";
        private bool focused;

        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public ContentType contentType;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text { get => text_; set => Set(value, true); }
        public bool isFocused => focused;

        public void SetTextWithoutNotify(string input) => Set(input, false);

        private void Set(string input, bool notify)
        {
            var v = input ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (text_ == v) return;
            text_ = v;
            if (textComponent != null) textComponent.text = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) focused = true; }

        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(text_);
        }

        public override void Select() { base.Select(); ActivateInputField(); }
    }
}
