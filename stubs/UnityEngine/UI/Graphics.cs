// Stand-in for the Unity engine (UnityEngine.UI graphics: Graphic, Image, RawImage, Text, Outline, ICanvasRaycastFilter): values are held, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        // Nothing is drawn, so a fade lands at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        private Sprite overrideSprite_;
        private float fillAmount_ = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overrideSprite_ ? overrideSprite_ : sprite; set => overrideSprite_ = value; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fillAmount_; set => fillAmount_ = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string text_ = "";

        public virtual string text { get => text_; set => text_ = value ?? ""; }
        public int fontSize { get; set; } = 14;

        // Nothing is laid out, so the preferred size is estimated: half the font size per character, one font size per line.
        public virtual float preferredWidth => TextSize.Width(text_, fontSize);
        public virtual float preferredHeight => TextSize.Height(text_, fontSize);
    }

    internal static class TextSize
    {
        public static float Width(string text, float fontSize)
        {
            var w = 0;
            foreach (var line in text.Split('\n')) w = System.Math.Max(w, line.Length);
            return w * fontSize * 0.5f;
        }

        public static float Height(string text, float fontSize) => text.Split('\n').Length * fontSize;
    }

    public class VertexHelper
    {
        public void Clear() { }
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}

namespace UnityEngine
{
    // A component that says whether a point on the screen may hit the graphics of its object; no raycast runs in the stand-in.
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
