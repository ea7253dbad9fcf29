/*
 * Copies the engine's current and previous player logs from a fixed subfolder of a Windows known
 * folder into the JEM logger directory under raw-log names. The folder path comes from the shell32
 * SHGetKnownFolderPath call, which GetKnownFolderPath wraps, turning failures into exceptions and
 * freeing the native buffer. Any exception, including a failed lookup or a locked file, is logged
 * and not passed on to the caller.
 */
using System;
using System.Runtime.InteropServices;
using JEM.Core.Debugging;

namespace CombatHelicopters.Enhanced.Common
{
    public static class DumpRawLogFiles
    {
        [DllImport("shell32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)]Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        public static void CopyRawLogs()
        {
            try
            {
                // The known folder to resolve is chosen only by this GUID, and the subfolder paths
                // below are appended to the result.
                Guid playerLogFolderID = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");
                string locallowPath = GetKnownFolderPath(in playerLogFolderID);
                string locallowPlayerLogPath = locallowPath + "\\Selvolor\\Heliborne_ Enhanced Edition\\Player.log";
                string locallowPlayerPreviousLogPath = locallowPath + "\\Selvolor\\Heliborne_ Enhanced Edition\\Player-prev.log";

                string currentJemLoggingDirectory = JEMLogger.GetDirectory();
                string currentJemPlayerLogPath = currentJemLoggingDirectory + @"\Player-raw.log";
                string currentJemPlayerPreviousLogPath = currentJemLoggingDirectory + @"\Player-raw-prev.log";

                if (System.IO.File.Exists(locallowPlayerLogPath)) // @CURRENT
                {
                    // File.Copy without overwrite throws if the target exists, so any old copy is
                    // deleted first. A missing source log is skipped without a message.
                    if (System.IO.File.Exists(currentJemPlayerLogPath))
                        System.IO.File.Delete(currentJemPlayerLogPath);
                    System.IO.File.Copy(locallowPlayerLogPath, currentJemPlayerLogPath);
                }
                    
                if (System.IO.File.Exists(locallowPlayerPreviousLogPath)) // @PREVIOUS
                {
                    if (System.IO.File.Exists(currentJemPlayerPreviousLogPath))
                        System.IO.File.Delete(currentJemPlayerPreviousLogPath);
                    System.IO.File.Copy(locallowPlayerPreviousLogPath, currentJemPlayerPreviousLogPath);
                }

                // Both pairs of paths are logged even when one or both copies were skipped.
                UnityEngine.Debug.Log(locallowPlayerLogPath + " copied to " + currentJemPlayerLogPath + ", " + locallowPlayerPreviousLogPath + " copied to " + currentJemPlayerPreviousLogPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        private static string GetKnownFolderPath(in Guid knownFolderId)
        {
            IntPtr pPath = IntPtr.Zero;
            try
            {
                // A non-negative HRESULT means success. The string is copied out before the
                // finally block frees the shell-allocated buffer, and the buffer is freed on both
                // paths.
                int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pPath);
                if (hr >= 0)
                    return Marshal.PtrToStringAuto(pPath);
                throw Marshal.GetExceptionForHR(hr);
            }
            finally
            {
                if (pPath != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pPath);
            }
        }
    }
}
