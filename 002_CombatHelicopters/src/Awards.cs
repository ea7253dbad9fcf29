/*
 * Data asset holding the award list. On first access, Data builds a dictionary keyed by award ID
 * and reuses it on every later call.
 */
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;
using CombatHelicopters.Photon;

[Skip]
public class Awards : ScriptableObject
{
    [SerializeField]
    private AwardData[] Array;

    private Dictionary<int, AwardData> Dictionary;

    public Dictionary<int, AwardData> Data
    {
        get
        {
            if (Dictionary == null)
            {
                Dictionary = new Dictionary<int, AwardData>();
                var n = Array.N();
                for (int i = 0; i < n; i++)
                {
                    AwardData data = Array[i];
                    // Dictionary.Add throws on a repeated key, so each AwardData in Array needs
                    // its own ID.
                    Dictionary.Add(data.ID, data);
                }
            }
            return Dictionary;
        }
    }
}
