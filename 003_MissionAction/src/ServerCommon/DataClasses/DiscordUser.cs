/*
 * Discord login data is stored as JSON. Because the expiry is also kept as a minute-precision
 * invariant-culture string, GetJson writes that string before serializing and FromJson parses it
 * back into expires_at. DiscordUserConnect wraps a user with nickname and team for a channel join
 * and applies the same date steps to the user it holds.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    [System.Serializable]
    public class DiscordUser
    {
        public string discord_id;
        public string access_token;
        public string refresh_token;
        public string scope;
        public DateTime expires_at;
        public string expires_at_str;

        /// <summary>
        /// Seconds are dropped, so an expiry survives a save and load only to the minute.
        /// </summary>
        private static readonly string DateTimeFormat = "yyyy-MM-dd HH:mm";

        public bool NeedTokenRefresh
        {
            get
            {
                // A token counts as stale three hours after expires_at. For example, an expiry at
                // 10:00 with UtcNow at 13:30 gives 13:00 < 13:30, so it is true.
                return expires_at.AddHours(3) < DateTime.UtcNow;
            }
        }

        public string GetJson()
        {
            WriteDateToJson();
            return JsonConvert.SerializeObject(this);
        }
        public static DiscordUser FromJson(string userJson)
        {
            var data = JsonConvert.DeserializeObject<DiscordUser>(userJson);
            data.ReadDateFromJson();
            return data;
        }

        public void WriteDateToJson()
        {
            expires_at_str = expires_at.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }
        public void ReadDateFromJson()
        {
            // ParseExact throws if expires_at_str is null or does not match the format, so
            // FromJson needs JSON that was written through GetJson.
            expires_at = DateTime.ParseExact(expires_at_str, DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    [System.Serializable]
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
            var converted = JsonConvert.DeserializeObject<DiscordUserConnect>(json);
            converted.user.ReadDateFromJson();
            return converted;
        }
    }
}
