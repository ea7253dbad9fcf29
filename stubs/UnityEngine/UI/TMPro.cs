// Stand-in for TextMesh Pro (TMPro): labels and the input field hold their text, the dropdown holds its value and raises its event; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public enum TextAlignmentOptions { TopLeft = 257, MidlineLeft = 4097, Midline = 4098 }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string text_ = "";

        public virtual string text { get => text_; set => text_ = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        // Nothing is laid out, so the preferred size is estimated: half the font size per character, one font size per line.
        public float preferredWidth => TextSize.Width(text_, fontSize);
        public float preferredHeight => TextSize.Height(text_, fontSize);
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        private string text_ = "";
        private bool focused;

        public string text { get => text_; set => text_ = value ?? ""; }

        public bool isFocused => focused;

        public void ActivateInputField() { if (IsActive() && interactable) focused = true; }

        // No caret is kept: nothing is typed into the stand-in.
        public void MoveTextEnd(bool shift) { }

        public override void Select() { base.Select(); ActivateInputField(); }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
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
        public void ClearOptions() { options.Clear(); value_ = 0; }
    }
}
