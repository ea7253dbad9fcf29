/*
 * Holds award definitions as a serialized array and exposes them as a dictionary keyed by ID,
 * built on the first access to Data.
 */
using System.Collections.Generic;

using Beebyte.Obfuscator;
using UnityEngine;

[System.Serializable]
[Skip]
public class AwardData
{
    public int ID;
    public string LocalizationID;
    public Sprite Icon;
    public Sprite HiddenIcon;
    public Sprite MipMapIcon;
}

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
            // Built once and then reused, so later changes to Array are not picked up;
            // Dictionary.Add throws if two entries share an ID.
            if (null == Dictionary)
            {
                Dictionary = new Dictionary<int, AwardData>();
                for (int i = 0, n = Array.N(); i < n; ++i)
                {
                    var data = Array[i];
                    Dictionary.Add(data.ID, data);
                }
            }
            return Dictionary;
        }
    }
}
