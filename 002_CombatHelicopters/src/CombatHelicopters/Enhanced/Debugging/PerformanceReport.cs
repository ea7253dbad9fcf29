/*
 * Timing sample for one frame: frame number, frame time, FPS and two jitter flags.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.Debugging
{
    public struct PerformanceReport
    {
        public uint Frame;
        public float FrameTime;
        public int FramePerSecond;
        public bool WasJitter;
        public bool WasJitterNegative;
    }
}
