/*
 * Token credentials for a linked account, converted to and from JSON with Newtonsoft. The expiry
 * is copied into a fixed-format string: GetJson writes that string before serializing and FromJson
 * parses it back after deserializing, so the restored expires_at comes from the string.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    [Serializable]
    public class DiscordUser
    {
        /// <summary>
        /// Minute precision: seconds are dropped, so an expiry of 14:05:59 is restored as 14:05.
        /// </summary>
        private static readonly string DateTimeFormat = "yyyy-MM-dd HH:mm";
        
        public string discord_id;
        public string access_token;
        public string refresh_token;
        public string scope;
        public DateTime expires_at;

        /// <summary>
        ///HACK: because NewtonsoftJson parses DateTime objects from Utc to Local time...
        /// </summary>
        public string expires_at_str; 
        
        /// <summary>
        /// True once the UTC time is more than three hours past expires_at; for example, an expiry
        /// of 10:00 reports a refresh from just after 13:00.
        /// </summary>
        public bool NeedTokenRefresh => expires_at.AddHours(3) < DateTime.UtcNow;


        public string GetJson()
        {
            WriteDateToJson();
            return JsonConvert.SerializeObject(this);
        }
        
        public static DiscordUser FromJson(string userJson)
        {
            var result = JsonConvert.DeserializeObject<ServerCommon.DataClasses.DiscordUser>(userJson);
            result.ReadDateFromJson();
            return result;
        }

        public void WriteDateToJson()
        {
            expires_at_str = expires_at.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public void ReadDateFromJson()
        {
            expires_at = DateTime.ParseExact(expires_at_str, DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
