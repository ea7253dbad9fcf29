// Stands in for the NVIDIA Highlights SDK wrapper: the feature is not available here, so nothing is recorded, grouped or shown.
namespace NVIDIA
{
    public static class Highlights
    {
        public enum HighlightType { None = 0, Incident = 1, Achievement = 2 }

        public enum HighlightSignificance { None = 0, Neutral = 1, Good = 2, ExtremelyGood = 3 }

        /// <summary>A name in one language; nothing reads it back, as nothing is shown.</summary>
        public class TranslationEntry
        {
            public TranslationEntry(string language, string translation) { }
        }

        public class HighlightDefinition
        {
            public string Id;
            public HighlightType HighlightTags;
            public HighlightSignificance Significance;
            public bool UserDefaultInterest;
            public TranslationEntry[] NameTranslationTable;
        }

        public class OpenGroupParams
        {
            public string Id;
            public TranslationEntry[] GroupDescriptionTable;
        }

        public class CloseGroupParams
        {
            public string id;
            public bool destroyHighlights;
        }

        public class GroupView
        {
            public string GroupId;
            public HighlightSignificance SignificanceFilter;
            public HighlightType TagFilter;
        }

        public struct VideoHighlightParams
        {
            public string groupId;
            public string highlightId;
            public int startDelta;
            public int endDelta;
        }

        /// <summary>
        /// Every call here does nothing, while the real wrapper hands each one to the NVIDIA
        /// Highlights native library.
        /// </summary>
        public static void RequestPermissions() { }
        public static void OpenGroup(OpenGroupParams openGroupParams) { }
        public static void CloseGroup(CloseGroupParams closeGroupParams) { }
        public static void SetVideoHighlight(VideoHighlightParams videoHighlightParams) { }
        public static void OpenSummary(GroupView[] summaryParams) { }
        public static void UpdateLog() { }
        public static void ReleaseHighlightsSDK() { }
    }
}
