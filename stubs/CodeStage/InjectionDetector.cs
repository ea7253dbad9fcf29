// Stand-in for Code Stage's Anti-Cheat Toolkit injection detector (CodeStage.AntiCheat.Detectors).
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class InjectionDetector
    {
        /// <summary>Starts watching for injected assemblies; none is ever injected into the stand-in, so the callback is never called.</summary>
        public static void StartDetection(Action<string> callback) { }
    }
}
