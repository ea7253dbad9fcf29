/*
 * ArrayWithDictionary keeps a serialized array of ID-bearing items and lazily builds a lookup by
 * ID from it on first access to Dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class IDable
{
    public string ID = string.Empty;
}

[Serializable]
public class ArrayWithDictionary<T> where T : IDable
{
    public T[] Array;

    private Dictionary<string, T> DictionaryValue;

    public Dictionary<string, T> Dictionary
    {
        get
        {
            if(null == DictionaryValue)
            {
                DictionaryValue = new Dictionary<string, T>();
                Refresh();
            }
            return DictionaryValue;
        }
    }

    /// <summary>
    /// Rebuilds the lookup from Array; call it after changing Array, since the dictionary is not
    /// updated otherwise. Duplicate IDs keep the first item and log an error.
    /// </summary>
    public void Refresh()
    {
        if(null == DictionaryValue)
        {
            DictionaryValue = new Dictionary<string, T>();
        }
        else
        {
            DictionaryValue.Clear();
        }
        for(int i = 0, count = Array.N(); i < count; ++i)
        {
            T item = Array[i];
            if(!DictionaryValue.ContainsKey(item.ID))
            {
                DictionaryValue.Add(item.ID, item);
            }
            else
            {
                Debug.LogErrorFormat("ArrayWithDictionary.Refresh ERROR: multiple elements with the same ID='{0}'", item.ID);
            }
        }
    }
}
