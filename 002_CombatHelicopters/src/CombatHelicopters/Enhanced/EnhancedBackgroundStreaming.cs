/*
 * Tracks named background tasks and mirrors them onto the streaming reporter GUI. Callers pair
 * ReportWorkerBegin and ReportWorkerEnd around a task and may call ReportWorkerProgress in
 * between. Every call updates the static IsWorking flag and the GUI through TryAdjustReportStatus
 * and TryAdjustReportProgress. The GUI shows one task at a time, the one with the highest
 * progress. While no reporter instance exists the GUI calls are skipped, but the task list is
 * still kept up to date.
 */
using System.Collections.Generic;
using CombatHelicopters.Enhanced.GUI;
using JEM.Unity.Common;
using JetBrains.Annotations;

namespace CombatHelicopters.Enhanced
{
    /// <summary>
    ///     Wraps actual background workers reporting to the EnhancedGUIStreamingReporter GUI.
    /// </summary>
    public sealed class EnhancedBackgroundStreaming : JEMSingletonBehaviour<EnhancedBackgroundStreaming>
    {
        /// <summary>
        /// Open tasks keyed by TaskName; ReportWorkerBegin keeps the list free of duplicate names.
        /// </summary>
        private readonly List<WorkerReport> _reports = new List<WorkerReport>();
        public static bool IsWorking { get; private set; }

        protected override void OnAwake()
        {
        }

        public void ReportWorkerBegin(in string taskName)
        {
            // A repeated begin for the same name keeps the existing entry and its progress instead
            // of resetting it to 0.
            var alreadyContains = false;
            for (var i = 0; i < _reports.Count; i++)
                if (_reports[i].TaskName == taskName)
                {
                    alreadyContains = true;
                    break;
                }

            if (!alreadyContains)
                _reports.Add(new WorkerReport
                {
                    TaskName = taskName,
                    Progress = 0f
                });

            var activeState = true;
            TryAdjustReportStatus(activeState);
        }

        public void ReportWorkerProgress(in string taskName, in float progress)
        {
            for (var i = 0; i < _reports.Count; i++)
            {
                var report = _reports[i];
                if (report.TaskName == taskName)
                {
                    // WorkerReport is a class, so this changes the entry held in the list. An
                    // unknown name changes nothing, but the GUI is still refreshed below.
                    report.Progress = progress;
                    break;
                }
            }

            TryAdjustReportProgress();
        }

        public void ReportWorkerEnd(in string taskName)
        {
            for (var i = 0; i < _reports.Count; i++)
                if (_reports[i].TaskName == taskName)
                {
                    _reports.RemoveAt(i);
                    break;
                }

            var activeState = false;
            TryAdjustReportStatus(activeState);
        }

        private void TryAdjustReportStatus(in bool activeState)
        {
            // True only while at least one task is listed and the caller is a begin; an end call
            // always sets it to false, even with other tasks still listed.
            IsWorking = _reports.Count != 0 && activeState;
            if (EnhancedGUIStreamingReporter.Instance != null)
            {
                var state = IsWorking;
                EnhancedGUIStreamingReporter.Instance.AdjustStatus(state);
            }

            TryAdjustReportProgress();
        }

        private void TryAdjustReportProgress()
        {
            if (EnhancedGUIStreamingReporter.Instance == null) return;

            if (_reports.Count == 0)
            {
                // An empty list resets the bar to no text and zero fill.
                var zeroSpeed = true;
                string text = null;
                var fillAmount = 0f;
                EnhancedGUIStreamingReporter.GetInstance().AdjustProgress(zeroSpeed, text, fillAmount);
            }
            else
            {
                // Shows the task that is furthest along; ties keep the earlier entry because the
                // comparison is strict. For example, progresses 0.3, 0.7 and 0.7 show the second
                // task.
                var report = _reports[0];
                if (_reports.Count > 1)
                    for (var i = 0; i < _reports.Count; i++)
                    {
                        var activeReport = _reports[i];
                        if (activeReport.Progress > report.Progress)
                            report = activeReport;
                    }

                var instance = EnhancedGUIStreamingReporter.GetInstance();
                var zeroSpeed = false;
                var text = report.TaskName.ToUpper();
                var fillAmount = report.Progress;
                instance.AdjustProgress(zeroSpeed, text, fillAmount);
            }
        }

        private class WorkerReport
        {
            [UsedImplicitly] public string TaskName;
            [UsedImplicitly] public float Progress;
        }
    }
}
