/*
 * Performance snapshot taken at Time. It holds raw FPS beside the average, minimum and maximum,
 * memory counters as ints, the scene name, and the camera's position and orientation.
 */
using System;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Debugging
{
    public struct PerformanceSummary
    {
        public DateTime Time;
        public int RawFPS;

        public int FPSAvg;
        public int FPSMin;
        public int FPSMax;

        public int MemoryReserved;
        public int MemoryReservedUnused;
        public int MemoryAllocated;
        public int MemoryMonoUsed;
        public int MemoryMonoHeap;

        public string Scene;

        public Vector3 CameraPosition;
        public Quaternion CameraOrientation;
    }
}
