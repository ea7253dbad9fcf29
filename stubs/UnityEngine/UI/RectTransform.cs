// Stand-in for the Unity engine (RectTransform, CanvasGroup, CanvasRenderer): UI rectangles laid out by real anchor math; nothing is drawn.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMin_ = new Vector2(0.5f, 0.5f), anchorMax_ = new Vector2(0.5f, 0.5f), pivot_ = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => anchorMin_; set { var p = anchoredPosition; anchorMin_ = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get => anchorMax_; set { var p = anchoredPosition; anchorMax_ = value; anchoredPosition = p; } }
        public Vector2 pivot { get => pivot_; set { var p = anchoredPosition; pivot_ = value; anchoredPosition = p; } }

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        // The point in the parent's rectangle that anchoredPosition is measured from: between the anchors, placed by the pivot.
        private Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                return new Vector2(
                    r.x + r.width * (anchorMin_.x + (anchorMax_.x - anchorMin_.x) * pivot_.x),
                    r.y + r.height * (anchorMin_.y + (anchorMax_.y - anchorMin_.y) * pivot_.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var a = AnchorReference; localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, anchorMax_ - anchorMin_) + sizeDelta;
                return new Rect(-pivot_.x * size.x, -pivot_.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot_);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot_);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot_);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot_);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public void SetAlpha(float alpha) => this.alpha = alpha;
        public float GetAlpha() => alpha;
    }
}
