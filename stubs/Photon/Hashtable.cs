// Stand-in for ExitGames.Client.Photon.Hashtable: the key/value table that events and properties carry.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>A missing key reads as null; setting adds or replaces.</summary>
        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>Entries come as DictionaryEntry, so callers may write foreach (DictionaryEntry e in table).</summary>
        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (var pair in (Dictionary<object, object>)this)
            {
                yield return new DictionaryEntry(pair.Key, pair.Value);
            }
        }
    }
}
