/*
 * Helmet loadout record for one team (model, patch and flag ids), with Newtonsoft JSON helpers for
 * one helmet or a list of helmets, and a readable ToString for logs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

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
        public override string ToString()
        {
            return String.Format("[{0}], model: {1}, patch: {2}, flag: {3}", Team, ModelID, PatchID, FlagID);
        }
    }
}
