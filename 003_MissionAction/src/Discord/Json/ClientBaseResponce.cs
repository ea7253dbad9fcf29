using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace Discord.Json
{
    [Serializable]
    public class ClientBaseResponce
    {
        public string cmd;
        /// <summary>
        /// Holds the raw JSON text of the data field; the getters unescape it before use.
        /// </summary>
        public string data;
        public string evt;
        public string nonce;

        public T GetData<T>()
        {
            // Unescaping undoes the escaping added when the data node was turned into a string.
            return JsonConvert.DeserializeObject<T>(Regex.Unescape(data));
        }

        public string GetDataString()
        {
            return Regex.Unescape(data);
        }

        public override string ToString()
        {
            // Compares with string.Empty, so a null nonce still prints its label.
            return cmd + ", ev: " + evt + (nonce != string.Empty ? ", nonce: " + nonce : string.Empty) + ", data: " + Regex.Unescape(data);
        }
    }

    [Serializable]
    public class ClientAuthorizeResponse
    {
        public string code;
    }

    [Serializable]
    public class ClientResponseError
    {
        public string code;
        public string message;

        public override string ToString()
        {
            return "[" + code + "] " + message;
        }
    }
}
