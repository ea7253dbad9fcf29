/*
 * Dictionary helpers: one copies the keys into a new array, the other returns a caller-given
 * fallback instead of throwing when a key is missing.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DictionaryExtensions
{
    public static TKey[] KeysToArray<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        var keysCollection = dictionary.Keys;
        // The array is filled once, so later changes to the dictionary do not affect it.
        var keys = new TKey[keysCollection.Count];
        keysCollection.CopyTo(keys, 0);
        return keys;
    }


    /// <summary>
    /// Gets value from dictionary or returns defualt value
    /// </summary>
    public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        TValue value;
        if (dictionary.TryGetValue(key, out value)) return value;
        else return defaultValue;
    }
}
