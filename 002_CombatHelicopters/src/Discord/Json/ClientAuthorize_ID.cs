/*
 * Message shapes for the RPC exchange. Outgoing commands carry a nonce and typed args, and may
 * also name an event. The generic server reply keeps its payload as a string, which is unescaped
 * before it is read, logged or parsed as JSON.
 */
using System;

namespace Discord.Json {

    [Serializable]
    public class ClientAuthenticate { //Client -> Server method
        public string access_token;
    }

    [Serializable]
    public class ClientCMD<T> { //Client -> Server method
        public string cmd;
        public string nonce;
        public T args;
    }

    [Serializable]
    public class ClientEVT<T> : ClientCMD<T> { //Client -> Server method
        public string evt;
    }

    [Serializable]
    public class ClientBaseResponce { //Server -> Client responce
        public string cmd;
        public string data;
        public string evt;
        public string nonce;

        public T GetData<T>() {
            // Regex.Unescape turns escape sequences such as backslash-quote back into plain
            // characters, and only then does Newtonsoft parse the text as T.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(System.Text.RegularExpressions.Regex.Unescape(data));
        }
        public string GetDataString() {
            return System.Text.RegularExpressions.Regex.Unescape(data);
        }
        public override string ToString() {
            return cmd + ", ev: " + evt + (nonce != "" ? ", nonce: " + nonce : "") + ", data: " + System.Text.RegularExpressions.Regex.Unescape(data);
        }
    }
}
