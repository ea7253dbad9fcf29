/*
 * Holds one helmet's team slot and its model, patch and flag ids, and converts single helmets or
 * lists of them to and from JSON using Newtonsoft's default settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ServerCommon.DataClasses
{
    public class DatabaseHelmet
    {
        public int Team;
        public string ModelID;
        public string PatchID;
        public string FlagID;

        public static string GetJson(DatabaseHelmet helmet)
        {
            return JsonConvert.SerializeObject(helmet);
        }

        public static string GetJson(List<DatabaseHelmet> helmets)
        {
            return JsonConvert.SerializeObject(helmets);
        }

        public static DatabaseHelmet FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DatabaseHelmet>(json);
        }

        public static List<DatabaseHelmet> FromJsonList(string json)
        {
            return JsonConvert.DeserializeObject<List<DatabaseHelmet>>(json);
        }

        /// <summary>
        /// Produces a readable one-line summary for logs, not JSON; GetJson gives the storable
        /// form.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}], model: {1}, patch: {2}, flag: {3}", this.Team, this.ModelID, this.PatchID, this.FlagID);
        }

        public DatabaseHelmet()
        {
        }
    }
}
