/*
 * Wraps an account with a nickname and a team for JSON transfer. It passes the expiry string
 * handling to the nested user, which must be non-null in both directions.
 */
using System;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    [Serializable]
    public class DiscordUserConnect
    {
        public DiscordUser user;
        public string nickname;
        public int team;

        public string GetJson()
        {
            user.WriteDateToJson();
            return JsonConvert.SerializeObject(this);
        }
        
        public static DiscordUserConnect FromJson(string json)
        {
            var result = JsonConvert.DeserializeObject<ServerCommon.DataClasses.DiscordUserConnect>(json);
            result.user.ReadDateFromJson();
            return result;
        }
    }
}
