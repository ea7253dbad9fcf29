/*
 * Per-team result of a helmet equip check, sent as a JSON list. A result counts as a success only
 * when neither the model nor the patch is flagged as wrong.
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

        public bool Success => ModelIsWrong == false && PatchIsWrong == false;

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
