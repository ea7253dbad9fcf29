/*
 * Per-team result of equipping a helmet, serialized as a list in JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServerCommon.DataClasses
{
    public class HelmetEquipResult
    {
        public int Team;
        public bool ModelIsWrong;
        public bool PatchIsWrong;

        /// <summary>
        /// True only when neither the model nor the patch is flagged as wrong.
        /// </summary>
        public bool Success { get { return !ModelIsWrong && !PatchIsWrong; } }

        public static string GetJson(List<HelmetEquipResult> results)
        {
            return JsonConvert.SerializeObject(results);
        }
        public static List<HelmetEquipResult> FromJson(string json)
        {
            return JsonConvert.DeserializeObject<List<HelmetEquipResult>>(json);
        }
    }
}
