/*
 * Plain data classes that mirror the JSON of Discord voice settings, shortcut-capture requests and
 * their responses, with small helpers for reading them. The snake_case field names are the JSON
 * keys. VoiceSettingsIO carries a chosen device id and volume. VoiceSettingsIOGet adds the list of
 * available devices, and its helpers look up ids, names and positions in that list.
 * VoiceSettingsMode turns between its string "type" and the VoiceType enum. ShortcutKeyCombo
 * stores its key kind as an int, with an enum view over it.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Discord.Json
{
    // GetSettings
    [System.Serializable]
    public class VoiceSettingsBase
    {
        public VoiceSettingsMode mode;
        public bool automatic_gain_control;
        public bool echo_cancellation;
        public bool noise_suppression;
        public bool qos;
        public bool silence_warning;
        public bool deaf;
        public bool mute;

        [System.Serializable]
        public class VoiceSettingsIOGet : VoiceSettingsIO
        {
            //Response
            public Device[] available_devices;

            /// <summary>
            /// Only the literal id "default" is replaced, and it is replaced by the first listed
            /// device's id. The method returns true whenever the id was "default", even when the
            /// list is empty and the id stays "default". It returns false for any other id.
            /// </summary>
            public bool FixDeviceIdIfNeeded()
            {
                if (device_id != "default")
                    return false;

                if (available_devices.Length > 0)
                    device_id = available_devices[0].id;
                return true;
            }

            public int GetCurrentDeviceID()
            {
                return GetDeviceIndexById(device_id);
            }
            public int GetDeviceIndexById(string deviceID)
            {
                // Linear scan by exact string match. The first matching device wins, and -1 means
                // no match, which is what ContainsDeviceID tests for.
                for (int i = 0, s = available_devices.Length; i < s; i++)
                {
                    var current = available_devices[i];
                    if (current.id == deviceID)
                        return i;
                }
                return -1;
            }
            public bool ContainsDeviceID(string deviceID)
            {
                return GetDeviceIndexById(deviceID) >= 0;
            }
            /// <summary>
            /// Names come out in the same order as available_devices, so a position from
            /// GetDeviceIndexById also picks the matching name in this list.
            /// </summary>
            public List<string> GetDeviceNames()
            {
                var names = new List<string>(available_devices.Length);
                foreach (var device in available_devices)
                {
                    names.Add(device.name);
                }
                return names;
            }
        }

        [System.Serializable]
        public class VoiceSettingsIO
        {
            //Request
            public string device_id;
            public float volume;
            //Response
            [System.Serializable]
            public class Device
            {
                public string id;
                public string name;
            }
        }

        [System.Serializable]
        public class VoiceSettingsMode
        {
            //Request
            public string type;
            public bool auto_threshold;
            public float threshold;
            public float delay;
            public ShortcutKeyCombo[] shortcut;
            //Extra enums
            public enum VoiceType
            {
                PushToTalk,
                VoiceActivity,
                Total
            }

            /// <summary>
            /// VoiceType.Total only counts the real modes, so passing it logs an error and leaves
            /// "type" unchanged.
            /// </summary>
            public void SetVoiceType(VoiceType voiceType)
            {
                switch (voiceType)
                {
                    case VoiceType.PushToTalk:
                        type = "PUSH_TO_TALK";
                        break;
                    case VoiceType.VoiceActivity:
                        type = "VOICE_ACTIVITY";
                        break;
                    default:
                        Debug.LogError("Unsupported voice mode type: " + voiceType);
                        break;
                }
            }
            /// <summary>
            /// Any string other than the two known ones is logged and treated as VoiceActivity, so
            /// callers always get a usable mode.
            /// </summary>
            public VoiceType GetVoiceType()
            {
                switch (type)
                {
                    case "PUSH_TO_TALK":
                        return VoiceType.PushToTalk;
                    case "VOICE_ACTIVITY":
                        return VoiceType.VoiceActivity;
                    default:
                        Debug.LogError("Unknown voice mode recieved: " + type);
                        return VoiceType.VoiceActivity;
                }
            }
            [System.Serializable]
            public class ShortcutKeyCombo
            {
                public int type;
                public int code;
                public string name;

                public enum Type
                {
                    Keyboard = 0,
                    Mouse = 1,
                    KeyboardModifierKey = 2,
                    Gamepad = 3,
                }
                /// <summary>
                /// Casts the raw JSON int straight to the enum, so a value outside 0-3 comes back
                /// as an unnamed Type value.
                /// </summary>
                public Type KeyType { get { return (Type)type; } }
                public void SetKeyType(Type keyType)
                {
                    type = (int)keyType;
                }
            }
        }
    }

    // Capture shortcut

    [System.Serializable]
    public class CaptureShortcutJson
    {
        /// <summary>
        /// Request body for capturing a shortcut, and below it the response that carries the
        /// captured key combos in the same ShortcutKeyCombo shape the voice mode uses.
        /// </summary>
        public string action;
    }
    [System.Serializable]
    public class CaptureShortcutResponseJson
    {
        public VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo[] shortcut;
    }
}
