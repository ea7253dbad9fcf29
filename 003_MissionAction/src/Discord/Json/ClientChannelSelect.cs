using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientChannelSelect
    {
        /// <summary>
        /// Channel chosen by the game server.
        /// </summary>
        public string channel_id;
        /// <summary>
        /// Seconds the app may take to join.
        /// </summary>
        public int timeout;
        /// <summary>
        /// False on first try; set true to leave a current voice channel.
        /// </summary>
        public bool force;
    }

    [Serializable]
    public class ClientChannelID
    {
        public string channel_id;
    }

    [Serializable]
    public class ChannelInfoJson
    {
        public string id;
        public string name;
        public int type;
        public int bitrate;
        public int user_limit;
        public string guild_id;
        public int position;
        public VoiceStateJson[] voice_states;
    }

    [Serializable]
    public class VoiceStateJson
    {
        /// <summary>
        /// Local only, updated by speaking events and kept out of serialization.
        /// </summary>
        [NonSerialized] public bool IsUserSpeaking;
        public VoiceState voice_state;
        public User user;
        public string nick;
        public int volume;
        public bool mute;
        public Pan pan;

        [Serializable]
        public class VoiceState
        {
            public bool mute;
            public bool deaf;
            public bool self_mute;
            public bool self_deaf;
            public bool suppress;
        }

        [Serializable]
        public class User
        {
            /// <summary>
            /// Key for ChannelVoiceStates; create, delete and speaking events all match on it.
            /// </summary>
            public string id;
            public string username;
            public string discriminator;
            public string avatar;
            public bool bot;
        }

        [Serializable]
        public class Pan
        {
            public float left;
            public float right;
        }
    }

    [Serializable]
    public class SpeakingStateJson
    {
        /// <summary>
        /// Matched against VoiceStateJson.user.id.
        /// </summary>
        public string user_id;
    }
}
