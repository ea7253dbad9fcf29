/*
 * Shows a toggleable on-screen performance readout fed by the EnhancedPerformanceReporter
 * singleton, which each refresh method fetches anew. Update does nothing while the drawer is
 * hidden. When the drawer is shown, Update toggles the system panel on Keypad3 and runs two
 * separate unscaled-time timers: one rewrites the text labels, the other rebuilds three bar
 * graphs. Each graph scales one per-summary FPS statistic against the reporter's overall average
 * and hands the ratios to an EnhancedPerformanceGraph. SetDrawerActive is the only public switch,
 * and it sets both panels together.
 */
using UnityEngine;
using TMPro;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;

namespace CombatHelicopters.Enhanced.Debugging
{
    public sealed class EnhancedPerformanceDrawer : MonoBehaviour
    {
        [Space] public UIFadeAnimation Panel;
        public UIFadeAnimation SystemPanel;
        [Space] public TextMeshProUGUI FrameTimeCurrent;
        public TextMeshProUGUI FrameNumber;
        [Space] public TextMeshProUGUI FPSCurrent;
        public TextMeshProUGUI FPSCurrentMin;
        public TextMeshProUGUI FPSCurrentMax;
        public TextMeshProUGUI FPSCurrentAvg;
        [Space] public EnhancedPerformanceGraph FPSGraphCurrent;
        public EnhancedPerformanceGraph FPSGraphCurrentMin;
        public EnhancedPerformanceGraph FPSGraphCurrentMax;
        [Space] public TextMeshProUGUI MemoryReserved;
        public TextMeshProUGUI MemoryAllocated;
        public TextMeshProUGUI MemoryMono;
        /// <summary>
        /// Minimum seconds between text refreshes and between graph refreshes. They are measured in
        /// unscaled time, so both keep updating while Time.timeScale is zero.
        /// </summary>
        public float TextRefreshTime = 0.5f;
        public float GraphRefreshTime = 0.5f;
        /// <summary>
        /// Label colours chosen by SetText: below 25 FPS is critical, 25 to 44 is low, and 45 and
        /// above is normal.
        /// </summary>
        [Space] public Color FPSNormalColor = Color.white;
        public Color FPSLowColor = Color.white;
        public Color FPSCriticalColor = Color.white;

        public bool IsDrawn { get; private set; }
        public bool IsSystemDrawn { get; private set; }
        /// <summary>
        /// Unscaled timestamps of the last graph refresh and the last text refresh, compared
        /// against the intervals in Update.
        /// </summary>
        private float _graphTime;
        private float _textTime;

        private void Awake()
        {
            // Starts hidden; the drawer only comes up through SetDrawerActive(true).
            SetDrawerActive(false);
            SystemPanel.SetActive(false, deactivate: false);
        }

        private void Update()
        {
            // While the drawer is hidden, the hotkey and both timers are skipped. The timestamps
            // therefore go stale, and the first visible frame refreshes text and graphs
            // immediately.
            if (!IsDrawn)
                return;
            
            if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                // Keypad3 flips only the system panel; the main panel stays as SetDrawerActive
                // left it.
                IsSystemDrawn = !IsSystemDrawn;
                SystemPanel.SetActive(IsSystemDrawn, deactivate: false);
            }

            // Example: with TextRefreshTime 0.5 and the last refresh at 10.0, the text is next
            // rewritten on the first frame after 10.5. The new stamp is the current frame's time,
            // so a late frame pushes later refreshes back rather than catching up.
            if (Time.unscaledTime - _textTime > TextRefreshTime)
            {
                _textTime = Time.unscaledTime;
                ReadjustText();
            }

            if (Time.unscaledTime - _graphTime > GraphRefreshTime)
            {
                _graphTime = Time.unscaledTime;
                RebuildFpsGraphCurrent();
                RebuildFpsGraphCurrentMin();
                RebuildFpsGraphCurrentMax();
            }
        }

        private void ReadjustText()
        {
            EnhancedPerformanceReporter reporter = JEMSingletonBehaviour<EnhancedPerformanceReporter>.GetInstance();

            FrameTimeCurrent.text = $"{reporter.FrameTime:0.0} ms";
            FPSCurrent.text = $"{reporter.FPS} FPS";

            // Pairs the reporter's frame count with this frame's own Time.deltaTime at five
            // decimals, not with a value from the reporter.
            FrameNumber.text = $"{reporter.Frame}f/{Time.deltaTime:0.00000}d";

            SetText(FPSCurrentMin, reporter.FPSMin);
            SetText(FPSCurrentMax, reporter.FPSMax);
            SetText(FPSCurrentAvg, reporter.FPSAvg);

            // Memory values are printed straight from the reporter with one decimal; no unit
            // conversion is done here.
            MemoryReserved.text = $"{reporter.MemoryReserved:0.0}/{reporter.MemoryReservedUnused:0.0}";
            MemoryAllocated.text = $"{reporter.MemoryAllocated:0.0}";
            MemoryMono.text = $"{reporter.MemoryMonoUsed:0.0}/{reporter.MemoryMonoHeap:0.0}";
        }

        private void RebuildFpsGraphCurrent()
        {
            EnhancedPerformanceReporter reporter = JEMSingletonBehaviour<EnhancedPerformanceReporter>.GetInstance();
            // One bar per reporter summary, in summary order; the graph drops any values beyond
            // its own bar count.
            float[] frames = new float[reporter.Summaries.Count];
            bool maximization = false;
            float maximizeTo = 0f;

            for (int i = 0; i < reporter.Summaries.Count; i++)
            {
                // Ratio of this summary's average FPS to the overall average, e.g. 45 against 60
                // gives 0.75.
                float ratio = (float) reporter.Summaries[i].FPSAvg / reporter.FPSAvg;
                frames[i] = ratio;

                if (ratio > 1f)
                {
                    maximization = true;

                    if (ratio > maximizeTo)
                        maximizeTo = ratio;
                }
            }

            // If any ratio exceeds 1, every ratio is divided by the largest, so the tallest bar is
            // exactly full: ratios 0.5, 1 and 1.5 become about 0.33, 0.67 and 1. If none exceeds
            // 1, the values are left as they are, so the tallest bar can stay below full.
            if (maximization)
            {
                for (int i = 0; i < frames.Length; i++)
                    frames[i] /= maximizeTo;
            }

            FPSGraphCurrent.RebuildGraph(frames);
        }

        private void RebuildFpsGraphCurrentMin()
        {
            EnhancedPerformanceReporter reporter = JEMSingletonBehaviour<EnhancedPerformanceReporter>.GetInstance();
            float[] frames = new float[reporter.Summaries.Count];
            bool maximization = false;
            float maximizeTo = 0f;

            for (int i = 0; i < reporter.Summaries.Count; i++)
            {
                // Same scaling as RebuildFpsGraphCurrent, but uses each summary's minimum FPS,
                // still measured against the overall average rather than an overall minimum.
                float ratio = (float) reporter.Summaries[i].FPSMin / reporter.FPSAvg;
                frames[i] = ratio;

                if (ratio > 1f)
                {
                    maximization = true;

                    if (ratio > maximizeTo)
                        maximizeTo = ratio;
                }
            }

            if (maximization)
            {
                for (int i = 0; i < frames.Length; i++)
                    frames[i] /= maximizeTo;
            }

            FPSGraphCurrentMin.RebuildGraph(frames);
        }

        private void RebuildFpsGraphCurrentMax()
        {
            EnhancedPerformanceReporter reporter = JEMSingletonBehaviour<EnhancedPerformanceReporter>.GetInstance();
            float[] frames = new float[reporter.Summaries.Count];
            bool maximization = false;
            float maximizeTo = 0f;

            for (int i = 0; i < reporter.Summaries.Count; i++)
            {
                // Maximum FPS per summary over the overall average; any maximum above that average
                // triggers the rescale below.
                float ratio = (float) reporter.Summaries[i].FPSMax / reporter.FPSAvg;
                frames[i] = ratio;

                if (ratio > 1f)
                {
                    maximization = true;

                    if (ratio > maximizeTo)
                        maximizeTo = ratio;
                }
            }

            if (maximization)
            {
                for (int i = 0; i < frames.Length; i++)
                    frames[i] /= maximizeTo;
            }

            FPSGraphCurrentMax.RebuildGraph(frames);
        }

        private void SetText(TextMeshProUGUI text, int fps)
        {
            // Example: 30 FPS fails the first test and passes the second, so it gets FPSLowColor;
            // exactly 45 falls through to FPSNormalColor.
            if (fps < 25)
                text.color = FPSCriticalColor;
            else if (fps < 45)
                text.color = FPSLowColor;
            else
                text.color = FPSNormalColor;

            text.text = fps.ToString();
        }

        public void SetDrawerActive(in bool activeState)
        {
            // Both flags follow the one argument, so showing the drawer also shows the system
            // panel, whatever its previous Keypad3 state.
            IsDrawn = activeState;
            IsSystemDrawn = activeState;
            
            Panel.SetActive(activeState, deactivate: false);
            SystemPanel.SetActive(activeState, deactivate: false);
        }
    }
}
