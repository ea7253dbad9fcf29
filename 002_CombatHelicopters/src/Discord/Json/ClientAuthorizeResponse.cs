/*
 * Server reply to an authorization request, carrying only a code.
 */
using System;

namespace Discord.Json
{

    [Serializable]
    public class ClientAuthorizeResponse
    { //Server -> Client responce
        public string code;
    }
}
