// Stand-in for the Unity engine (UnityEngine.UI layout: LayoutElement, ContentSizeFitter, LayoutRebuilder): values are held; no layout pass runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        // No layout pass runs, so there is nothing to mark.
        protected void SetDirty() { }
    }

    // No layout pass runs in the stand-in: sizes stay as the game's code sets them.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
