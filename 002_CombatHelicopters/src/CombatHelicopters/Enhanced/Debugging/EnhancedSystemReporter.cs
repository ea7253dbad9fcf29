/*
 * Builds two text blocks, one with screen and graphics settings and one with OS and hardware
 * details. Each block is written into its TextMeshPro label and also returned, which lets
 * EnhancedPerformanceReporter put both into its report files. Both are built on awake. The
 * settings block is rebuilt whenever EnhancedGraphics raises OnGraphicsApplied, and the handler is
 * removed when the singleton is destroyed.
 */
using System;
using CombatHelicopters.Client;
using JEM.Unity.Common;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace CombatHelicopters.Enhanced.Debugging
{
    public sealed class EnhancedSystemReporter : JEMSingletonBehaviour<EnhancedSystemReporter>
    {
        public TextMeshProUGUI SettingsText;
        public TextMeshProUGUI SystemText;

        protected override void OnAwake()
        {
            RepaintSettingsText();
            RepaintSystemText();
            EnhancedGraphics.OnGraphicsApplied += OnGraphicsApplied;
        }

        /// <summary>
        /// Removing the handler keeps the static event from calling into a destroyed component.
        /// </summary>
        protected override void OnSingletonDestroyed() => EnhancedGraphics.OnGraphicsApplied -= OnGraphicsApplied;

        private void OnGraphicsApplied() => RepaintSettingsText();

        /// <summary>
        /// SettingsText has to be assigned. This runs on awake, after each graphics apply, and
        /// during every performance dump.
        /// </summary>
        public string RepaintSettingsText()
        {
            string text = string.Empty;
            
            //  WINDOW INFO
            text += "Screen: ";
            text += string.Format("\nWindow: {0}x{1}", Screen.width, Screen.height);
            text += $"\nDisplay: {Screen.currentResolution.ToString()}";
            text += string.Format("\nDPI: {0}", Screen.dpi);
            text += $"\nMode: {Screen.fullScreenMode.ToString()}";

            // SETTINGS INFO
            text += "\n";
            text += "\n" + "Settings:";
            // Each line reads "key: current@def_default", using the current setting and the
            // default from GraphicsDefault.
            foreach (var setting in GameSettings.GraphicsDefault)
                text += string.Format("\n{0}: {1}@def_{2}", setting.Key, GameSettings.GetGraphicSetting(setting.Key), setting.Value);

            SettingsText.text = text;
            return text;
        }

        public string RepaintSystemText()
        {
            string text = string.Empty;

            // SYSTEM INFO
            text += "System:";
            text += $"\n\tName: {SystemInfo.deviceName}";
            text += $"\n\tOs: {SystemInfo.operatingSystem}";

            // CPU
            text += "\n";
            text += "\n" + "CPU:";
            text += $"\n\tModel: {SystemInfo.processorType}";
            text += string.Format("\n\tCores: {0}", SystemInfo.processorCount);
            // Unity reports systemMemorySize and graphicsMemorySize in megabytes.
            text += string.Format("\n\tMemory: {0} Mb", SystemInfo.systemMemorySize);

            // GPU
            text += "\n";
            text += "\n" + "GPU:";
            text += $"\n\tModel: {SystemInfo.graphicsDeviceName}";
            // If GetGraphicAPI throws for an unmapped device type, the exception leaves this
            // method before SystemText is set.
            text += $"\n\tAPI: {GetGraphicAPI()}";
            text += string.Format("\n\tMemory: {0} Mb", SystemInfo.graphicsMemorySize);
            text += string.Format("\n\tSM: {0}", SystemInfo.graphicsShaderLevel);

            SystemText.text = text;
            return text;
        }

        [NotNull]
        private static string GetGraphicAPI()
        {
            // Maps common device types to short labels. A listed group of console and mobile types
            // is printed as its enum name followed by "(GRAPHIC API)". Any other type makes the
            // switch throw ArgumentOutOfRangeException.
            return SystemInfo.graphicsDeviceType switch
            {
                GraphicsDeviceType.OpenGL2 => "OpenGL 2.0",
                GraphicsDeviceType.OpenGLCore => "OpenGL Core",
                GraphicsDeviceType.OpenGLES2 => "OpenGL ES 2.0",
                GraphicsDeviceType.OpenGLES3 => "OpenGL ES 3.0",
                GraphicsDeviceType.Direct3D9 => "DX9",
                GraphicsDeviceType.Direct3D11 => "DX11",
                GraphicsDeviceType.Direct3D12 => "DX12",
                GraphicsDeviceType.XboxOne => "DX11 (XboxOne)",
                GraphicsDeviceType.XboxOneD3D12 => "DX12 (XboxOne)",
                GraphicsDeviceType.Vulkan => "Vulkan",
                GraphicsDeviceType.Null => "N/A",
                GraphicsDeviceType.PlayStation3 or GraphicsDeviceType.Xbox360
                or GraphicsDeviceType.PlayStationVita
                or GraphicsDeviceType.PlayStation4
                or GraphicsDeviceType.PlayStationMobile
                or GraphicsDeviceType.Metal
                or GraphicsDeviceType.N3DS
                or GraphicsDeviceType.Switch
                    => string.Format("{0} (GRAPHIC API)", SystemInfo.graphicsDeviceType),
                _ => throw new ArgumentOutOfRangeException(nameof(SystemInfo.graphicsDeviceType), SystemInfo.graphicsDeviceType, null)
            };
        }
    }
}
