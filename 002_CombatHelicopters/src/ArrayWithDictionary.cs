/*
 * Keeps a serialized array of elements that carry an ID, plus a lookup dictionary keyed by that
 * ID. The dictionary is built on first access and rebuilt by Refresh. Nothing here updates the
 * dictionary when Array changes, so callers must call Refresh after editing the array.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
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

    [NotNull]
    public Dictionary<string, T> Dictionary
    {
        get
        {
            if (null == DictionaryValue)
            {
                DictionaryValue = new Dictionary<string, T>();
                Refresh();
            }

            return DictionaryValue;
        }
    }

    public void Refresh()
    {
        if (null == DictionaryValue)
        {
            DictionaryValue = new Dictionary<string, T>();
        }
        else
        {
            DictionaryValue.Clear();
        }

        for (int i = 0; i < Array.N(); i++)
        {
            var elem = Array[i];
            // When IDs repeat, the first element keeps the key; each later duplicate is logged and
            // left out of the dictionary.
            if (!DictionaryValue.ContainsKey(elem.ID))
            {
                DictionaryValue.Add(elem.ID, elem);
            }
            else
            {
                Debug.LogErrorFormat("ArrayWithDictionary.Refresh ERROR: multiple elements with the same ID='{0}'", elem.ID);
            }
        }
    }
}
