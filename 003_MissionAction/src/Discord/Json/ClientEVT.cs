using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientEVT<T> : ClientCMD<T>
    {
        /// <summary>
        /// Adds the event name needed by SUBSCRIBE requests.
        /// </summary>
        public string evt;
    }
}
