// Stand-in for TextMesh Pro (TMPro): text labels, input field and dropdown hold their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string text_ = "";

        public virtual string text { get => text_; set => text_ = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public void SetText(string text) => this.text = text;

        // Nothing is laid out, so the preferred size is estimated: half the font size per character, one font size per line.
        public float preferredWidth
        {
            get { var w = 0; foreach (var line in text_.Split('\n')) w = Math.Max(w, line.Length); return w * fontSize * 0.5f; }
        }
        public float preferredHeight => text_.Split('\n').Length * fontSize;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        private string text_ = "";
        private bool focused;

        public TMP_Text textComponent;
        public int characterLimit;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public int caretPosition { get; set; }

        public string text
        {
            get => text_;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (text_ == v) return;
                text_ = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public bool isFocused => focused;

        public void ActivateInputField() { if (IsActive() && IsInteractable()) focused = true; }

        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(text_);
        }

        public void MoveTextEnd(bool shift) => caretPosition = text_.Length;

        public override void Select() { base.Select(); ActivateInputField(); }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        private List<OptionData> options_ = new List<OptionData>();
        private int value_;

        public TMP_Text captionText;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get => options_; set { options_ = value; RefreshShownValue(); } }

        public int value
        {
            get => value_;
            set
            {
                var v = Math.Max(0, Math.Min(value, options_.Count - 1));
                if (value_ == v) return;
                value_ = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) { options_.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) options_.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options_.Clear(); value_ = 0; RefreshShownValue(); }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = value_ < options_.Count ? options_[value_].text ?? "" : "";
        }
    }
}
