using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientAuthorize
    {
        public string client_id;
        public string rpc_token;

        /// <summary>
        /// Scopes asked for during AUTHORIZE.
        /// </summary>
        public string[] scopes = new[]
        {
            "rpc.api",
            "rpc",
            "identify",
            "gdm.join"
        };
    }
}
