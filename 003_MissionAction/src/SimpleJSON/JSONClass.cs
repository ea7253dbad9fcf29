/*
 * Stores a JSON object as a string-keyed dictionary of child nodes and implements JSONNode's keyed
 * and positional access, removal, enumeration, and text and binary writers over it. Positional
 * operations walk the dictionary with ElementAt, so an index means the dictionary's current
 * enumeration order and costs a linear scan. Every writer visits the same dictionary and asks each
 * child to write itself by the same call, so output nests recursively.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		#region implemented abstract members of JSONNode
		public override JSONNode this[string aKey]
		{
			get
			{
				// A missing key yields a JSONLazyCreator holding this object and the key instead
				// of null, and this getter itself does not add the key.
				if (m_Dict.ContainsKey(aKey))
					return m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}			
			set
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = value;
				else
					m_Dict.Add(aKey, value);
			}
		}
		public override JSONNode this[int aIndex]
		{
			get 
			{
				// Out-of-range reads return null rather than throwing.
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
			set 
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				// Writing by position keeps the existing key and replaces only its value.
				string key = m_Dict.ElementAt(aIndex).Key;
				m_Dict[key] = value;
			}
		}

		public override int Count
		{
			get { return m_Dict.Count; }
		}
		
		public override void Add(string aKey, JSONNode aItem)
		{
			// A null or empty key is stored under a fresh GUID string, so keyless adds never
			// collide and are reachable only by position or enumeration.
			if(!string.IsNullOrEmpty(aKey))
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
		
		public override JSONNode Remove(JSONNode aNode)
		{
			try
			{
				// First throws when no value matches by ==, and the catch turns that into a null
				// return; only the first match is removed.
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
				foreach(KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}
		#endregion

		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N;
		}

		public override string ToString()
		{
			string tmp = "{";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				// The string is just "{" until the first entry is added, so the separator goes
				// before every entry but the first.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += "\"" + Escape(N.Key) + "\":" + N.Value.ToString();
			}
			tmp += "}";
			return tmp;
		}

		public override string ToString(string aPrefix)
		{
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += "\"" + Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
			}
			tmp += "\n" + aPrefix + "}";
			return tmp;
		}

		public override string ToJSON (int prefix)
		{
			// Indentation is two spaces per level, e.g. prefix 0 gives 2 spaces here and its
			// children are written at prefix 1 with 4.
			string s = new string(' ', (prefix + 1) * 2);
			string result = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (result.Length > 3)
					result += ", ";
				result += "\n" + s;
				result += string.Format("\"{0}\": {1}", N.Key, N.Value.ToJSON(prefix+1));
			}
			result += "\n" + s + "}";
			return result;
		}

		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// Layout is the Class tag byte, the entry count, then each key string followed by that
			// child's own serialized form, so a reader must consume them in this order.
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Dict.Count);
			foreach(string K in m_Dict.Keys)
			{
				aWriter.Write(K);
				m_Dict[K].Serialize(aWriter);
			}
		}
	}
}
