/*
 * Stores a JSON array as an ordered list of child nodes, overriding JSONNode's indexers, add and
 * remove, enumeration, three text renderings and a binary form. Out-of-range reads return a
 * JSONLazyCreator bound to this array instead of throwing. Out-of-range or string-keyed writes
 * append instead of placing a node at an index, so the list never has gaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SimpleJSON
{
    public class JSONArray : JSONNode, IEnumerable
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= this.m_List.Count)
                {
                    // Reading index 5 of a 2-item array gives this placeholder instead of an
                    // exception.
                    return new JSONLazyCreator(this);
                }
                return this.m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= this.m_List.Count)
                {
                    // Writing index 10 of a 3-item array appends at index 3; negative indexes also
                    // append.
                    this.m_List.Add(value);
                }
                else
                {
                    this.m_List[aIndex] = value;
                }
            }
        }

        /// <summary>
        /// String keys have no meaning for an array: reads give a placeholder, and writes or Add
        /// ignore the key and append.
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                return new JSONLazyCreator(this);
            }
            set
            {
                this.m_List.Add(value);
            }
        }

        public override int Count
        {
            get
            {
                return this.m_List.Count;
            }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            this.m_List.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= this.m_List.Count)
            {
                // Out-of-range removal returns null and leaves the list unchanged.
                return null;
            }
            JSONNode result = this.m_List[aIndex];
            this.m_List.RemoveAt(aIndex);
            return result;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            // Returns the argument even when it was not in the list.
            this.m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (JSONNode N in this.m_List)
                {
                    yield return N;
                }
                yield break;
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (JSONNode N in this.m_List)
            {
                yield return N;
            }
            yield break;
        }

        public override string ToString()
        {
            string text = "[ ";
            foreach (JSONNode jsonnode in this.m_List)
            {
                // The text is longer than the 2-character "[ " only after the first item, so
                // commas go only between items; an empty array renders as "[  ]".
                if (text.Length > 2)
                {
                    text += ", ";
                }
                text += jsonnode.ToString();
            }
            return text + " ]";
        }

        public override string ToString(string aPrefix)
        {
            string text = "[ ";
            foreach (JSONNode jsonnode in this.m_List)
            {
                // The first pass sees length 2 and skips the comma; later passes see the earlier
                // newline and item, so each adds one.
                if (text.Length > 3)
                {
                    text += ", ";
                }
                text = text + "\n" + aPrefix + "   ";
                text += jsonnode.ToString(aPrefix + "   ");
            }
            return text + "\n" + aPrefix + "]";
        }

        public override string ToJSON(int prefix)
        {
            // Indent is two spaces per level, one level deeper than prefix: prefix 0 puts 2 spaces
            // before each item and before the closing bracket.
            string str = new string(' ', (prefix + 1) * 2);
            string text = "[ ";
            foreach (JSONNode jsonnode in this.m_List)
            {
                if (text.Length > 3)
                {
                    text += ", ";
                }
                text = text + "\n" + str;
                text += jsonnode.ToJSON(prefix + 1);
            }
            return text + "\n" + str + "]";
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Writes a leading byte of 1, then the Int32 count, then each child's own serialized
            // form in order.
            aWriter.Write((byte)1);
            aWriter.Write(this.m_List.Count);
            for (int i = 0; i < this.m_List.Count; i++)
            {
                this.m_List[i].Serialize(aWriter);
            }
        }
    }
}
