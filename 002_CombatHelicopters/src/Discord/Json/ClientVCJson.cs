/*
 * Voice channel payloads. Requests select or identify a channel, and the channel description comes
 * back with a list of voice states. A separate speaking payload carries one user id. Each voice
 * state nests the server's mute and deafen flags, the user's identity, a nickname, a volume, a
 * mute flag and a left/right pan.
 */
using System;

namespace Discord.Json {

    [Serializable]
    public class ClientChannelSelect { //Client -> Server method
        public string channel_id;
        public int timeout;
        public bool force;
    }
    
    [Serializable]
    public class ClientChannelID { //Client -> Server method
        public string channel_id;
    }
    
    [Serializable]
    public class ChannelInfoJson {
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
    public class VoiceStateJson {

        /// <summary>
        /// NonSerialized keeps this flag out of serialized output, so it starts false on every new
        /// or deserialized instance and only holds state set in memory.
        /// </summary>
        [NonSerialized]
        public bool IsUserSpeaking = false;

        public VoiceState voice_state;
        public User user;
        public string nick;
        public int volume;
        public bool mute;
        public Pan pan;

        [Serializable]
        public class VoiceState {
            public bool mute;
            public bool deaf;
            public bool self_mute;
            public bool self_deaf;
            public bool suppress;
        }

        [Serializable]
        public class User {
            public string id;
            public string username;
            public string discriminator;
            public string avatar;
            public bool bot;
        }

        [Serializable]
        public class Pan {
            public float left;
            public float right;
        }

    }

    [Serializable]
    public class SpeakingStateJson {
        public string user_id;
    }
}
