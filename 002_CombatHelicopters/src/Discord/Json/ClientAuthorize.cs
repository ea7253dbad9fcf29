/*
 * Payload for an authorization request: a client id, an RPC token and a default scope list.
 */
using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientAuthorize
    {
        public string client_id;
        public string rpc_token;
        public string[] scopes = new string[] { "rpc.api", "rpc", "identify", "gdm.join" };
    }
}
