/*
 * Samples frame time, FPS and memory on every frame after a warm-up. FPS is smoothed against short
 * spikes, and rolling windows hold per-frame reports and summaries. Every HistorySize sampled
 * frames, the summary window is condensed into one long-term record. Those records go to a text
 * file under the working directory on keypad 9, on a timer and on quit, with the settings and
 * system text from EnhancedSystemReporter added. Sampling runs whether or not IsReporterEnabled is
 * set. Keypad 6 toggles only the flag and the Drawer.
 */
using System;
using System.Collections.Generic;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatHelicopters.Enhanced.Debugging
{
    public sealed class EnhancedPerformanceReporter : JEMSingletonBehaviour<EnhancedPerformanceReporter>
    {
        public bool IsReporterEnabled { get; set; }

        /// <summary>
        /// Counts every Update, including the warm-up frames that SampleFrame skips.
        /// </summary>
        public uint Frame => _frame;

        public float FrameTime => _currentFrameTime;

        /// <summary>
        /// Returns the smoothed value, which holds the earlier FPS while a jitter streak is being
        /// tolerated.
        /// </summary>
        public int FPS => _lastFps;

        public int FPSAvg { get; private set; }

        public int FPSMin { get; private set; }

        public int FPSMax { get; private set; }

        /// <summary>
        /// Memory values are in megabytes: bytes divided by 1048576, truncated.
        /// </summary>
        public int MemoryReserved { get; private set; }

        public int MemoryReservedUnused { get; private set; }

        public int MemoryAllocated { get; private set; }

        public int MemoryMonoUsed { get; private set; }

        public int MemoryMonoHeap { get; private set; }

        [Range(16, 1024)] 
        public int HistorySize = 128;

        /// <summary>
        /// Seconds of unscaled time between automatic dumps. Because the stamp starts at 0, the
        /// first dump comes about 600 s after start.
        /// </summary>
        public int AutoDumpTime = 600;

        [Space]
        public EnhancedPerformanceDrawer Drawer;
        
        [Space]
        [Range(0, 1)]
        public float FpsJitterHelperPercentage = 0.3f;
        /// <summary>
        /// Number of jitter frames in a row that leave the smoothed FPS unchanged before it adopts
        /// the raw value.
        /// </summary>
        public int FpsJitterHelperFrames = 5;

        /// <summary>
        /// Reports and Summaries are rolling windows. SummariesLongTerm holds records since the
        /// last dump, and SummariesLongTermAll gathers every dumped batch for the quit report.
        /// </summary>
        public readonly List<PerformanceReport> Reports = new List<PerformanceReport>();
        public readonly List<PerformanceSummary> Summaries = new List<PerformanceSummary>();
        public readonly List<PerformanceSummary> SummariesLongTerm = new List<PerformanceSummary>();
        public readonly List<PerformanceSummary> SummariesLongTermAll = new List<PerformanceSummary>();

        private uint _frame;
        private float _currentFrameTime;
        private int _lastFps;
        private int _currentFps;
        private bool _currentWasJitter;
        private int _negativeJitterFrame;
        private bool _negativeJitteringDetected;
        private int _positiveJitterFrame;
        private bool _positiveJitteringDetected;
        /// <summary>
        /// Counts sampled frames toward the next long-term record.
        /// </summary>
        private int _reportIndex;
        private float _autoDumpTime;
        private int _longTermIndex;

        protected override void OnAwake()
        {
        }

        /// <summary>
        /// The quit dump passes all = true, so it writes the whole run's long-term history.
        /// </summary>
        private void OnApplicationQuit() => DumpReportInToFile(true);

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Keypad6))
            {
                bool state = !IsReporterEnabled;
                SetReporterActive(in state);
            }

            if (Input.GetKeyDown(KeyCode.Keypad9)) 
                DumpReportInToFile(false);

            SampleFrameBackground();
            SampleFrame();

            // With AutoDumpTime 600, the first dump runs on the first frame past 600 s of unscaled
            // time. The stamp then moves to that frame, so the next dump follows 600 s later.
            if (Time.unscaledTime - _autoDumpTime > AutoDumpTime)
            {
                _autoDumpTime = Time.unscaledTime; 
                Debug.Log("Performing auto performance dump.");
                DumpReportInToFile(false);
            }
        }

        private void SampleFrameBackground() => _frame++;

        private void SampleFrame()
        {
            // SKIP LAG @ START
            if (_frame < 100)
                return;

            // Unscaled time keeps time-scale changes out of the numbers. For example, 0.016 s
            // gives FrameTime 16 and FPS (int)(62.5) = 62.
            float time = Time.unscaledDeltaTime;
            _currentFrameTime = time * 1000.0f;
            _currentFps = (int) (1 / time); 
            
            // 1048576 is 1024*1024, so for example 1.5 GiB reserved reads as 1536.
            MemoryReserved = (int) (UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1048576.0f);
            MemoryReservedUnused =
                (int) (UnityEngine.Profiling.Profiler.GetTotalUnusedReservedMemoryLong() / 1048576.0f);
            MemoryAllocated = (int) (UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576.0f);
            MemoryMonoUsed = (int) (UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1048576.0f);
            MemoryMonoHeap = (int) (UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() / 1048576.0f);

            // FPS jitter calculator (not really accurate but for excluding FPS drops which can be caused by some background/foreground process, not by real engine performance)
            if (_lastFps <= 0)
                _lastFps = _currentFps;

            // Ratio of raw to smoothed FPS. It becomes 0 when either value is not positive, which
            // counts as a drop. For example, 40 against 60 gives 0.667, which is at or below 0.7,
            // so this is a negative jitter.
            float fpsRatio = _currentFps <= 0 || _lastFps <= 0 ? 0 : (float) _currentFps / _lastFps;
            // A drop counts only while no rise streak is open, and the reverse also holds. A
            // streak in one direction blocks the other until a normal frame resets both. With
            // FpsJitterHelperFrames 5, the first five jitter frames raise the counter, and from
            // the sixth the smoothed FPS follows the raw value.
            if (fpsRatio <= 1 - FpsJitterHelperPercentage && !_positiveJitteringDetected)
            {
                _negativeJitteringDetected = true;
                _currentWasJitter = true;
                if (_negativeJitterFrame >= FpsJitterHelperFrames)
                    _lastFps = _currentFps;
                else
                    _negativeJitterFrame++;
            }
            else if (fpsRatio >= 1 + FpsJitterHelperPercentage && !_negativeJitteringDetected)
            {
                _positiveJitteringDetected = true;
                _currentWasJitter = true;
                if (_positiveJitterFrame >= FpsJitterHelperFrames)
                    _lastFps = _currentFps;
                else
                    _positiveJitterFrame++;
            }
            else
            {
                // A normal frame closes both streaks and adopts raw FPS directly.
                _currentWasJitter = false;
                _negativeJitterFrame = 0;
                _negativeJitteringDetected = false;
                _positiveJitterFrame = 0;
                _positiveJitteringDetected = false;
                _lastFps = _currentFps;
            }

            // The report stores the smoothed FPS, not the raw value.
            PerformanceReport report = new PerformanceReport
            {
                Frame = _frame,
                FrameTime = _currentFrameTime,
                FramePerSecond = _lastFps,
                WasJitter = _currentWasJitter,
                WasJitterNegative = _negativeJitteringDetected
            };
            Reports.Add(report);

            // Dropping the oldest entry keeps the window at HistorySize entries.
            if (Reports.Count > HistorySize)
                Reports.RemoveAt(0);

            // GENERATE NEW SUMMARY
            FPSAvg = 0;
            // FPSMin starts at 9999 so any real sample replaces it. The average uses integer
            // division, for example (59+60+62)/3 = 60.
            FPSMin = 9999;
            FPSMax = 0;
            for (int i = 0; i < Reports.Count; i++)
            {
                PerformanceReport reportAtIndex = Reports[i];
                FPSAvg += reportAtIndex.FramePerSecond;
                if (FPSMin > reportAtIndex.FramePerSecond)
                    FPSMin = reportAtIndex.FramePerSecond;
                if (reportAtIndex.FramePerSecond > FPSMax)
                    FPSMax = reportAtIndex.FramePerSecond;
            }

            // Reports cannot be empty here, because a report was just added.
            FPSAvg /= Reports.Count;
            // Each summary pairs this frame's raw FPS with min, max and average over the smoothed
            // window.
            PerformanceSummary summary = new PerformanceSummary()
            {
                Time = DateTime.Now, 
                RawFPS = _currentFps,
                FPSMin = FPSMin,
                FPSMax = FPSMax,
                FPSAvg = FPSAvg
            };
            Summaries.Add(summary);

            if (Summaries.Count > HistorySize)
                Summaries.RemoveAt(0);

            // GENERATE LONG TERM SUMMARY
            // THIS SUMMARY WILL BE DUMPED IN TO FILE ONCE THE APP QUITS OR DUMP BUTTON WILL BE HIT
            if (++_reportIndex >= HistorySize)
            {
                // Reached once every HistorySize sampled frames, which is 128 by default. The
                // record averages each field over the current summary window with integer
                // division. It adds this frame's memory values, the active scene, and the main
                // camera pose, or zero and identity when there is no main camera.
                _reportIndex = 0;

                int rawFps = 0;
                int fpsMin = 0;
                int fpsMax = 0;
                int fpsAvg = 0;
                for (int i = 0; i < Summaries.Count; i++)
                {
                    PerformanceSummary reportAtIndex = Summaries[i];
                    rawFps += reportAtIndex.RawFPS;
                    fpsMin += reportAtIndex.FPSMin;
                    fpsMax += reportAtIndex.FPSMax;
                    fpsAvg += reportAtIndex.FPSAvg;
                }

                rawFps /= Summaries.Count;
                fpsMin /= Summaries.Count;
                fpsMax /= Summaries.Count;
                fpsAvg /= Summaries.Count;

                // CAMERA CHECK
                Camera camera = Camera.main;

                // LOG STUFF
                SummariesLongTerm.Add(new PerformanceSummary
                {
                    Time = DateTime.Now,
                    RawFPS = rawFps,
                    FPSMin = fpsMin,
                    FPSMax = fpsMax,
                    FPSAvg = fpsAvg,
                    MemoryReserved = MemoryReserved,
                    MemoryReservedUnused = MemoryReservedUnused,
                    MemoryAllocated = MemoryAllocated,
                    MemoryMonoUsed = MemoryMonoUsed,
                    MemoryMonoHeap = MemoryMonoHeap,
                    Scene = SceneManager.GetActiveScene().name,
                    CameraPosition = camera == null ? Vector3.zero : camera.transform.position,
                    CameraOrientation = camera == null ? Quaternion.identity : camera.transform.rotation,
                });
            }
        }

        /// <summary>
        /// Forwards the state to Drawer, which has to be assigned or the call throws.
        /// </summary>
        public void SetReporterActive(in bool activeState)
        {
            IsReporterEnabled = activeState;
            Drawer.SetDrawerActive(in activeState);
        }

        /// <summary>
        /// all picks between the whole-run history and only the records gathered since the last
        /// dump.
        /// </summary>
        private void DumpReportInToFile(bool all)
        {
            try
            {
                // The current batch is appended before the list is chosen, so an all = true dump
                // includes records that were never dumped.
                SummariesLongTermAll.AddRange(SummariesLongTerm);
                List<PerformanceSummary> dumpList = all ? SummariesLongTermAll : SummariesLongTerm;
                // The folder is relative to the process working directory and is created if
                // missing.
                string folder = Environment.CurrentDirectory + "/PerformanceReports";
                if (!System.IO.Directory.Exists(folder))
                    System.IO.Directory.CreateDirectory(folder);

                // The name comes from local time in the given pattern, and quit dumps get an
                // "_all" suffix.
                string fileName = $"{folder}/{DateTime.Now:yyyy-dd-M-HH-mm-ss}{(all ? "_all" : string.Empty)}.log";
                string report = string.Empty;
                report += $"{Application.productName} Performance Report";
                if (all)
                    report += " (ALL)";
                report += "\nApplication Version: " + Application.version;
                report += "\nUnity Version: " + Application.unityVersion;
                report += $"\nReport Time:{DateTime.Now:G}";
                report += "\n";
                // The header adds settings and system text when EnhancedSystemReporter exists.
                // Calling its Repaint methods also updates its on-screen labels.
                EnhancedSystemReporter reporterSystem = JEMSingletonBehaviour<EnhancedSystemReporter>.Instance;
                if (reporterSystem == null)
                    report += "SYSTEM REPORTER N/A";
                else
				{
                    report += "\n";
                    report += reporterSystem.RepaintSettingsText();
                    report += "\n\n";
                    report += reporterSystem.RepaintSystemText();
                }
                report += "\n\n";
                report += "\nGENERAL SUMMARY:";
                int rawFPS = 0;
                int fpsMin = 0;
                int fpsMax = 0;
                int fpsAvg = 0;
                int ignored = 0;
                
                // Records with raw FPS over 500 are left out of the sums and the divisor. For
                // example, four records with one at 700 are averaged over three. If the list is
                // empty or every record is left out, all four values stay 0.
                if (dumpList.Count != 0)
                {
                    for (int i = 0; i < dumpList.Count; i++)
                    {
                        PerformanceSummary reportAtIndex = dumpList[i];
                        if (reportAtIndex.RawFPS > 500) // SKIP MENU FRAMES
                        {
                            ignored++;
                            continue;
                        }
                        
                        rawFPS += reportAtIndex.RawFPS;
                        fpsMin += reportAtIndex.FPSMin;
                        fpsMax += reportAtIndex.FPSMax;
                        fpsAvg += reportAtIndex.FPSAvg;
                    }

                    if (dumpList.Count > ignored)
                    {
                        rawFPS /= dumpList.Count - ignored;
                        fpsMin /= dumpList.Count - ignored;
                        fpsMax /= dumpList.Count - ignored;
                        fpsAvg /= dumpList.Count - ignored;
                    }
                }

                report += $"\nRAW FPS: {rawFPS}";
                report += $"\nAVG FPS: {fpsAvg}";
                report += $"\nMIN FPS: {fpsMin}";
                report += $"\nMAX FPS: {fpsMax}";
                // Memory lines use the latest sampled values, not values taken from the records.
                report += $"\nMEMORY RESERVED/UNUSED: {MemoryReserved}/{MemoryReservedUnused}";
                report += $"\nMEMORY ALLOCATED: {MemoryAllocated}";
                report += $"\nMONO USED/HEAP: {MemoryMonoUsed}/{MemoryMonoHeap}";

                // LONG TERM DETAILS
                report += "\n\n";
                // The count is from SummariesLongTerm, so in an all = true dump it can differ from
                // the number of rows listed from dumpList.
                report += "\nLONG TERM REPORT:" + $" (total of {SummariesLongTerm.Count} records)";
                if (dumpList.Count > 0)
                {
                    report += "\n\nTIME\t\tAVG\t\tMIN\t\t\tMAX\t\tRAW\t\t"
                              + "RESERVED/UNUSED\tALLOCATED\tMONO USED/HEAP\t"
                              + "SCENE\t\tPOS\t\t\t\t\tROT";

                    for (int i = 0; i < dumpList.Count; i++)
                    {
                        PerformanceSummary reportAtIndex = dumpList[i];
                        // One tab-separated row per record, with the time in the long time
                        // pattern.
                        report += $"\n{reportAtIndex.Time:T}"
                                  + $"\t{reportAtIndex.FPSAvg}, " +
                                  $"\t{reportAtIndex.FPSMin}, " +
                                  $"\t\t{reportAtIndex.FPSMax}, " +
                                  $"\t{reportAtIndex.RawFPS}, " +
                                  $"\t{reportAtIndex.MemoryReserved}/{reportAtIndex.MemoryReservedUnused}, " +
                                  $"\t\t{reportAtIndex.MemoryAllocated}, " +
                                  $"\t\t{reportAtIndex.MemoryMonoUsed}/{reportAtIndex.MemoryMonoHeap}, " +
                                  $"\t\t{reportAtIndex.Scene}, " +
                                  $"\t{reportAtIndex.CameraPosition}, " +
                                  $"\t{reportAtIndex.CameraOrientation}";
                    }
                }

                System.IO.File.WriteAllText(fileName, report);
                Debug.Log($"New performance report saved in to {fileName}, all={all}");
                // SummariesLongTermAll keeps the cleared batch for the quit report.
                SummariesLongTerm.Clear(); // Clear all after dumping in to the file, will start new log interval
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
