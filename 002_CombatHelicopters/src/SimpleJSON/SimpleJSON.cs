/*
 * Implements the object node of a small JSON library. JSONClass keeps its members in a
 * string-keyed dictionary and supplies lookup by key or by position, insertion, three kinds of
 * removal, three text renderings and a binary encoding, while JSON.Parse passes text on to
 * JSONNode's parser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SimpleJSON
{
    public class JSONClass : JSONNode, IEnumerable
    {
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        /// <summary>
        /// Reading a missing key returns a new JSONLazyCreator tied to this object and key, not
        /// null. Writing either overwrites the existing key or adds a new one.
        /// </summary>
        public override JSONNode this[string aKey] { get { if (m_Dict.ContainsKey(aKey)) return m_Dict[aKey]; else return new JSONLazyCreator(this, aKey); } set { if (m_Dict.ContainsKey(aKey)) m_Dict[aKey] = value; else m_Dict.Add(aKey, value); } }
        /// <summary>
        /// Positional access walks the dictionary's enumeration with ElementAt, so its cost grows
        /// with Count. An out-of-range read gives null, and an out-of-range write is ignored.
        /// </summary>
        public override JSONNode this[int aIndex] { get { if (aIndex < 0 || aIndex >= m_Dict.Count) return null; return m_Dict.ElementAt(aIndex).Value; } set { if (aIndex < 0 || aIndex >= m_Dict.Count) return; string key = m_Dict.ElementAt(aIndex).Key; m_Dict[key] = value; } }
        public override int Count { get { return m_Dict.Count; } }

        /// <summary>
        /// A null or empty key stores the item under a fresh GUID string, so the item is kept but
        /// cannot be found by any name the caller knows. An existing key is overwritten.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (!String.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = aItem;
                else
                    m_Dict.Add(aKey, aItem);
            }
            else
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);
        }

        public override JSONNode Remove(string aKey)
        {
            if (!m_Dict.ContainsKey(aKey))
                return null;
            JSONNode tmp = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return tmp;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
                return null;
            var item = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(item.Key);
            return item.Value;
        }

        /// <summary>
        /// First throws when no value matches, and the catch turns that into null. Only the first
        /// matching entry is removed.
        /// </summary>
        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                var item = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(item.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                    yield return N.Value;
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                yield return N;
        }

        public override string ToString()
        {
            string result = "{";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
            {
                // The result is just "{" before the first member, so a comma is added only once a
                // member has been written.
                if (result.Length > 2)
                    result += ", ";
                result += "\"" + JSONNode.Escape(N.Key) + "\":" + N.Value.ToString();
            }
            result += "}";
            return result;
        }

        /// <summary>
        /// Each nesting level adds three spaces. Because "{ " already has length 2, a length above
        /// 3 means that a member has been written.
        /// </summary>
        public override string ToString(string aPrefix)
        {
            string result = "{ ";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
            {
                if (result.Length > 3)
                    result += ", ";
                result += "\n" + aPrefix + "   ";
                result += "\"" + JSONNode.Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
            }
            result += "\n" + aPrefix + "}";
            return result;
        }

        public override string ToJSON(int prefix)
        {
            // Indents by (prefix + 1) * 2 spaces, for example 2 spaces at prefix 0. The closing
            // brace uses the same indent.
            string s = new string(' ', (prefix + 1) * 2);
            string result = "{ ";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
            {
                if (result.Length > 3)
                    result += ", ";
                result += "\n" + s;
                result += string.Format("\"{0}\": {1}", N.Key, N.Value.ToJSON(prefix + 1));
            }
            result += "\n" + s + "}";
            return result;
        }

        /// <summary>
        /// Writes a tag byte, then the member count as an int, then each key as a length-prefixed
        /// BinaryWriter string followed by its value's own encoding. A reader has to consume them
        /// in this same order.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(m_Dict.Count);
            foreach (string K in m_Dict.Keys)
            {
                aWriter.Write(K);
                m_Dict[K].Serialize(aWriter);
            }
        }
    }

    // / <summary>
    // / Parser for JSON text.
    // / </summary>
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
