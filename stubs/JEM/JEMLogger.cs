// Stand-in for JEM's logger (JEM.Core.Debugging): lines are written through Debug.Log; no log files are kept.
using System;
using System.IO;
using UnityEngine;

namespace JEM.Core.Debugging
{
    public enum JEMLogType
    {
        Info,
        Warn,
        Err,
        Assert,
        Fatal
    }

    public static class JEMLogger
    {
        [ThreadStatic] private static bool appending;

        /// <summary>Writes one line; a line logged while another is being written (a log hook calling back) is dropped.</summary>
        public static void Append(JEMLogType type, string message, string source, string stackTrace)
        {
            if (appending) return;
            appending = true;
            try
            {
                var line = "[" + source + "] " + message;
                switch (type)
                {
                    case JEMLogType.Info: Debug.Log(line); break;
                    case JEMLogType.Warn: Debug.LogWarning(line); break;
                    default: Debug.LogError(string.IsNullOrEmpty(stackTrace) ? line : line + "\n" + stackTrace); break;
                }
            }
            finally
            {
                appending = false;
            }
        }

        /// <summary>The folder the logger would keep its files in.</summary>
        public static string GetDirectory() => Path.Combine(Path.GetTempPath(), "JEMLogs");

        /// <summary>The stand-in keeps no log files, so there is nothing to clear.</summary>
        public static void ClearLoggerDirectory() { }
    }
}
