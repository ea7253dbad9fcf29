/*
 * Builds a fixed pool of bar items once in Awake by cloning a template under a content transform.
 * Each RebuildGraph call then fills those bars from an array of ratios, matching bars to array
 * entries by index.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Debugging
{
    public sealed class EnhancedPerformanceGraph : MonoBehaviour
    {
        private struct GraphItem
        {
            public RectTransform Instance;
            public Image Foreground;
            public Image Background;
        }

        [Space] public int GraphFrames;
        [Space] public GameObject FpsGraphItem;
        public RectTransform FpsGraphContent;
        /// <summary>
        /// Pool of created bars in creation order, which is also the order RebuildGraph fills them.
        /// </summary>
        private readonly List<GraphItem> _fpsGraphContent = new List<GraphItem>();
        private int _fpsGraphPosition;

        private void Awake()
        {
            for (int i = 0; i < GraphFrames; i++)
            {
                GameObject graphInstance = Instantiate(FpsGraphItem, FpsGraphContent);
                // Clones are activated explicitly, so the template itself can stay inactive in the
                // scene.
                graphInstance.SetActive(true);

                // The template must have direct children named exactly "Fill Background" and "Fill
                // Foreground". Both fills start at zero, so the bars are empty until the first
                // rebuild.
                Image background = graphInstance.transform.Find("Fill Background").GetComponent<Image>();
                background.fillAmount = 0f;

                Image foreground = graphInstance.transform.Find("Fill Foreground").GetComponent<Image>();
                foreground.fillAmount = 0f;

                var item = new GraphItem
                {
                    Instance = graphInstance.GetComponent<RectTransform>(),
                    Foreground = foreground,
                    Background = background
                };
                _fpsGraphContent.Add(item);
            }
        }

        public void RebuildGraph([NotNull] in float[] frames)
        {
            if (frames is null)
                throw new System.ArgumentNullException(nameof(frames));

            for (int i = 0; i < frames.Length; i++)
            {
                // Values beyond the pool are dropped; if the array is shorter, the remaining bars
                // keep whatever fill they had.
                if (i >= _fpsGraphContent.Count)
                    break;

                float fill = frames[i];
                // GraphItem is a struct, but its fields are references, so writing through this
                // copy still changes the pooled images.
                GraphItem item = _fpsGraphContent[i];
                item.Background.fillAmount = fill;
                item.Foreground.fillAmount = fill;
            }
        }
    }
}
