// Stand-in for the Unity engine (RectTransform, CanvasGroup, CanvasRenderer): UI rectangles placed by real math; nothing is drawn.
namespace UnityEngine
{
    // The anchors stay at the engine's default, the parent's centre: the game's files never set them.
    public sealed class RectTransform : Transform
    {
        private Vector2 pivot_ = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // Changing the pivot keeps anchoredPosition, so the rectangle moves around the pivot.
        public Vector2 pivot { get => pivot_; set { var p = anchoredPosition; pivot_ = value; anchoredPosition = p; } }

        public Rect rect => new Rect(-pivot_.x * sizeDelta.x, -pivot_.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        // anchoredPosition is the pivot's offset from the anchor, the centre of the parent's rectangle.
        private Vector2 Anchor
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - Anchor;
            set { var a = Anchor; localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
        }

        // The lower left corner's offset from the anchor; setting it keeps the upper right corner in place.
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
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public void SetAlpha(float alpha) => this.alpha = alpha;
    }
}
