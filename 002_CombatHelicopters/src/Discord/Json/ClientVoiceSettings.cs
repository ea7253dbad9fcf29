using System;

namespace Discord.Json
{
    [Serializable]
    public class VoiceSettingsGet : VoiceSettingsBase
    {
        public VoiceSettingsIOGet input;
        public VoiceSettingsIOGet output;
    }
    
    [Serializable]
    public class VoiceSettingsSet : VoiceSettingsBase
    {
        public VoiceSettingsIO input;
        public VoiceSettingsIO output;

        /// <summary>
        /// Unfortunately classes can be deserialized either to VoiceSettingsSet or VoiceSettingsIOGet
        /// </summary>
        public static VoiceSettingsSet Create(VoiceSettingsGet settings)
        {
            // Copies the settings through JSON, which drops available_devices, since the set form
            // has no such field.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<VoiceSettingsSet>(Newtonsoft.Json.JsonConvert.SerializeObject(settings));
        }
    }

    [Serializable]
    public class VoiceSettingsBase
    {
        /// <summary>
        /// How do we determine when someone is using?
        /// </summary>
        [Serializable]
        public class VoiceSettingsMode
        {
            /// <summary>
            /// Indicates intended type of behavior, but does not have any behavioral effects by itself.
            /// </summary>
            public enum VoiceType
            {
                /// <summary>
                /// Total counts the values and has no string form; SetVoiceType logs an error for
                /// it.
                /// </summary>
                PushToTalk, VoiceActivity, Total
            }
        
            /// <summary>
            /// Indicates a shortcut or hotkey.
            /// </summary>
            [Serializable]
            public class ShortcutKeyCombo
            {
                /// <summary>
                /// Type of input device.
                /// </summary>
                public enum Type
                {
                    Keyboard, Mouse, KeyboardModifierKey, Gamepad
                }
                public int type;
                public int code;
                public string name;

                /// <summary>
                /// Casts the raw number without checks, so unknown numbers give enum values that
                /// have no name.
                /// </summary>
                public Type KeyType => (Type) type;

                public void SetKeyType(Type keyType) => type = (int) keyType;
            }

            /// <summary>
            /// Normalizes values from string to enum.
            /// Discord API docs states that type must be one of 'PUSH_TO_TALK', 'VOICE_ACTIVITY'. 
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
                    // On an unsupported value, type is left unchanged.
                    default:
                        UnityEngine.Debug.LogError("Unsupported voice mode type: "+ voiceType);
                        break;
                }
            }

            /// <summary>
            /// Converts string object to enum, since client api deals with strings only.
            /// </summary>
            public VoiceType GetVoiceType()
            {
        
                switch (type)
                {
                    case "PUSH_TO_TALK":
                        return VoiceType.PushToTalk;
                    case "VOICE_ACTIVITY":
                        return VoiceType.VoiceActivity;
                    // Unknown or null strings fall back to VoiceActivity after logging an error.
                    default:
                        UnityEngine.Debug.LogError("Unknown voice mode recieved: "+ type);
                        return VoiceType.VoiceActivity;
                }
            }

            public string type; // Type of VAD Activation.
            public bool auto_threshold; // Automatically computers sensitivity threshold.
            public float threshold; // Threshold where VAD detects sound. ("Sensitivity").
            public float delay; // Time since activation in seconds.
            public ShortcutKeyCombo[] shortcut; // Value and type of input device.
        }

        [Serializable]
        public class VoiceSettingsIOGet : VoiceSettingsIO
        {
            public VoiceSettingsIO.Device[] available_devices;


            public bool FixDeviceIdIfNeeded()
            {
                // "default" is replaced with the first listed device; true is returned even when
                // the list is empty and nothing changed.
                if (device_id == "default")
                {
                    // Throws if available_devices is null.
                    if (available_devices.Length > 0)
                    {
                        device_id = available_devices[0].id;
                    }

                    return true;
                }

                return false;
            }

            public int GetCurrentDeviceID()
            {
                return GetDeviceIndexById(device_id);
            }

            public int GetDeviceIndexById(string deviceID)
            {
                for (int i = 0, count = available_devices.Length; i < count; i++)
                {
                    if (available_devices[i].id == deviceID)
                    {
                        return i;
                    }
                }    

                // -1 means the id is not among the available devices.
                return -1;
            }

            public bool ContainsDeviceID(string deviceID)
            {
                return GetDeviceIndexById(deviceID) >= 0;
            }

            public System.Collections.Generic.List<string> GetDeviceNames()
            {
                var result = new System.Collections.Generic.List<string>(available_devices.Length);

                foreach (var device in available_devices)
                {
                    result.Add(device.name);
                }

                return result;
            }
        }

        [Serializable]
        public class VoiceSettingsIO
        {
            [Serializable]
            public class Device
            {
                public string id; //device ID
                public string name; //device name
            }

            public string device_id; //selected device ID
            /// <summary>
            /// Stored scaled by 100, so for example 0.5 is sent as 50.
            /// </summary>
            public float volume; //volume * 100
        }

        public VoiceSettingsMode mode;
        public bool automatic_gain_control; // Controls AGC feature of RTC Connection.
        public bool echo_cancellation; // Controls echo cancellation feature of RTC Connection.
        public bool noise_suppression; // Controls noise suppression feature of RTC Connection.
        public bool qos; // Controls QoS feature of RTC Connection.
        public bool silence_warning; // Controls silence warning alerts of RTC Connection.
        public bool deaf;
        public bool mute;
    }

    [Serializable]
    public class CaptureShortcutJson {
        //Requests the client to listen for a keypress. A caller can send a START only when the client has a READY event.
        // If a SET_VOICE_SETTINGS is sent with shortcut keys while the client is capturing, the capture request will be aborted and SET_VOICE_SETTINGS will be responded in a normal way. 
        public string action; // START or STOP
    }

    [Serializable]
    public class CaptureShortcutResponseJson {
        public VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo[] shortcut; // querry CAPTURE_SHORTCUT_CHANGE in sequence
    }
}
