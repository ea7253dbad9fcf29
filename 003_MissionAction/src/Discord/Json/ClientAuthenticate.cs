using System;

namespace Discord.Json
{
    [Serializable]
    public class ClientAuthenticate
    {
        /// <summary>
        /// Token obtained by the server exchange in CreateUserData.
        /// </summary>
        public string access_token;
    }
}
