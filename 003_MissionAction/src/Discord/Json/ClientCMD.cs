using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientCMD<T>
    {
        /// <summary>
        /// Serialized with JsonUtility, so only public fields are sent.
        /// </summary>
        public string cmd;
        public string nonce;

        public T args;
    }
}
