/*
 * Server error reply, rendered by ToString as the code in brackets followed by the message.
 */
using System;

namespace Discord.Json {

    [Serializable]
    public class ClientResponseError { //Server -> Client responce
        public string code;
        public string message;
        public override string ToString() {
            return "[" + code + "] " + message;
        }
    }
}
