// Stand-in for the Unity engine (Application, RuntimePlatform, ScreenCapture, Screen, Resolution, Cursor, SystemInfo, GraphicsDeviceType): plain values, settable folders; nothing is opened or shown (an address to open is only recorded).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer }

    public static class Application
    {
        private static string dataPath_, persistentDataPath_, streamingAssetsPath_;

        public static event Action<string, string, LogType> logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>The game's data folder; settable by the host, by default "Data" under the current folder.</summary>
        public static string dataPath
        {
            get => dataPath_ ?? Path.Combine(Directory.GetCurrentDirectory(), "Data");
            set => dataPath_ = value;
        }

        /// <summary>Settable by the host; by default "StreamingAssets" under <see cref="dataPath"/>. Asset bundles are folders in it.</summary>
        public static string streamingAssetsPath
        {
            get => streamingAssetsPath_ ?? Path.Combine(dataPath, "StreamingAssets");
            set => streamingAssetsPath_ = value;
        }

        /// <summary>Settable by the host; by default "PersistentData" under the current folder. PlayerPrefs are kept here.</summary>
        public static string persistentDataPath
        {
            get => persistentDataPath_ ?? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
            set => persistentDataPath_ = value;
        }

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool genuineCheckAvailable => false;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "";
        public static string unityVersion => "stand-in";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>True for the scenes the host registered with SceneManager.RegisterSceneBuilder.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.IsRegistered(levelName);

        /// <summary>Asks the frame loop to stop: OnApplicationQuit is sent at the end of this frame and no more frames run.</summary>
        public static void Quit() => EngineLoop.RequestQuit();

        /// <summary>The addresses the game asked to open, in order; nothing is opened.</summary>
        public static List<string> OpenedURLs { get; } = new List<string>();

        public static void OpenURL(string url) => OpenedURLs.Add(url);
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static bool lockCursor { get => Cursor.lockState == CursorLockMode.Locked; set => Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "none";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType => UnityEngine.Rendering.GraphicsDeviceType.Null;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGL2, Direct3D9, Direct3D11, PlayStation3, Null, Xbox360, OpenGLES2, OpenGLES3, PlayStationVita, PlayStation4,
        XboxOne, PlayStationMobile, Metal, OpenGLCore, Direct3D12, N3DS, Vulkan, Switch, XboxOneD3D12
    }
}
