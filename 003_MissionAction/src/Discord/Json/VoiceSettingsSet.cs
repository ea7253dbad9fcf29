using Newtonsoft.Json;
using System;

namespace Discord.Json
{
    /// <summary>
    /// Shape returned by GET_VOICE_SETTINGS; input and output use the get-side type.
    /// </summary>
    [Serializable]
    public class VoiceSettingsGet : VoiceSettingsBase
    {
        public VoiceSettingsBase.VoiceSettingsIOGet input;
        public VoiceSettingsBase.VoiceSettingsIOGet output;
    }

    [Serializable]
    public class VoiceSettingsSet : VoiceSettingsBase
    {
        public VoiceSettingsBase.VoiceSettingsIO input;
        public VoiceSettingsBase.VoiceSettingsIO output;

        /// <summary>
        /// Copies shared fields by a JSON round trip; fields with no match in the set type are
        /// dropped.
        /// </summary>
        public static VoiceSettingsSet Create(VoiceSettingsGet settings)
        {
            string json = JsonConvert.SerializeObject(settings);
            return JsonConvert.DeserializeObject<VoiceSettingsSet>(json);
        }
    }
}
