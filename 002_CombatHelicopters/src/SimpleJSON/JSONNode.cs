using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
    public enum JSONBinaryTag
    {
        Class = 2
    }

    /// <summary>
    /// Base of every JSON node. A plain node has no children: indexers give null, Value is empty.
    /// </summary>
    public class JSONNode
    {
        /// <summary>
        /// The base reads give null for any index or key, and writes are ignored. Container
        /// subclasses override these.
        /// </summary>
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        /// <summary>
        /// Unlike the other Remove overloads, this one returns the node it was given.
        /// </summary>
        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        public override string ToString() { return ""; }
        /// <summary>
        /// The base ignores the indentation argument and writes the same text as ToString().
        /// </summary>
        public virtual string ToString(string aPrefix) { return ToString(); }
        public virtual string ToJSON(int prefix) { return ToString(); }
        public virtual void Serialize(BinaryWriter aWriter) { }

        /// <summary>
        /// Value read as an int; text that is not a whole number gives 0.
        /// </summary>
        public int AsInt
        {
            get
            {
                int result;
                // Allowed are surrounding whitespace and a leading sign, nothing else. " 42 "
                // gives 42. "12.0", "1,000" and values beyond the int range give 0, as does a null
                // Value.
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        internal static string Escape(string aText)
        {
            var result = new StringBuilder(aText.Length);
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '\"': result.Append("\\\""); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    case '\b': result.Append("\\b"); break;
                    case '\f': result.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            result.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            result.Append(c);
                        break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Parses JSON text into JSONClass, JSONArray and JSONData nodes. Malformed text throws
        /// FormatException.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // The text must hold exactly one value with only whitespace after it, so "1 2" throws.
            // A null string throws NullReferenceException rather than FormatException.
            int pos = 0;
            JSONNode result = ParseElement(aJSON, ref pos);
            SkipWhitespace(aJSON, ref pos);
            if (pos != aJSON.Length)
                throw new FormatException("JSON: unexpected text at " + pos);
            return result;
        }

        private static JSONNode ParseElement(string s, ref int pos)
        {
            SkipWhitespace(s, ref pos);
            if (pos >= s.Length)
                throw new FormatException("JSON: unexpected end");
            char c = s[pos];
            if (c == '{')
            {
                var node = new JSONClass();
                pos++;
                SkipWhitespace(s, ref pos);
                // An empty object is handled before the loop because the loop always expects a
                // key.
                if (pos < s.Length && s[pos] == '}') { pos++; return node; }
                while (true)
                {
                    SkipWhitespace(s, ref pos);
                    string key = ParseString(s, ref pos);
                    SkipWhitespace(s, ref pos);
                    Expect(s, ref pos, ':');
                    node.Add(key, ParseElement(s, ref pos));
                    SkipWhitespace(s, ref pos);
                    // After a comma the next key is required, so a trailing comma as in {"a":1,}
                    // throws.
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, '}');
                    return node;
                }
            }
            if (c == '[')
            {
                var node = new JSONArray();
                pos++;
                SkipWhitespace(s, ref pos);
                if (pos < s.Length && s[pos] == ']') { pos++; return node; }
                while (true)
                {
                    // Array items are added with a null key. A trailing comma as in [1,] reaches
                    // an empty token and throws.
                    node.Add(null, ParseElement(s, ref pos));
                    SkipWhitespace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, ']');
                    return node;
                }
            }
            if (c == '\"')
                return new JSONData(ParseString(s, ref pos), true);

            // Numbers, true and false are kept as their text; null holds no text.
            int start = pos;
            // A bare token ends at a comma, a closing bracket, whitespace or the end of the text.
            while (pos < s.Length && s[pos] != ',' && s[pos] != '}' && s[pos] != ']' && !char.IsWhiteSpace(s[pos]))
                pos++;
            if (pos == start)
                throw new FormatException("JSON: unexpected '" + c + "' at " + pos);
            string text = s.Substring(start, pos - start);
            // Only the exact lowercase "null" becomes a node with no text. It writes back as null
            // but reads as an empty Value.
            return new JSONData(text == "null" ? null : text, false);
        }

        private static string ParseString(string s, ref int pos)
        {
            Expect(s, ref pos, '\"');
            var result = new StringBuilder();
            while (pos < s.Length)
            {
                // Every character other than a backslash or quote is copied as is, raw newlines
                // included.
                char c = s[pos++];
                if (c == '\"')
                    return result.ToString();
                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }
                // A backslash as the last character leaves the loop and ends in the
                // unterminated-string error.
                if (pos >= s.Length)
                    break;
                char e = s[pos++];
                switch (e)
                {
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 't': result.Append('\t'); break;
                    case 'b': result.Append('\b'); break;
                    case 'f': result.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > s.Length)
                            throw new FormatException("JSON: bad escape at " + pos);
                        // Exactly four hex digits are read. Non-hex text makes int.Parse throw
                        // FormatException, and a surrogate pair arrives as two separate escapes.
                        result.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    // Any other escaped character stands for itself, so \", \\ and \/ give a
                    // quote, a backslash and a slash.
                    default: result.Append(e); break;
                }
            }
            throw new FormatException("JSON: unterminated string");
        }

        private static void SkipWhitespace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
                throw new FormatException("JSON: expected '" + c + "' at " + pos);
            // The position advances only past a matching character.
            pos++;
        }
    }

    /// <summary>
    /// A string, number, true, false or null (held as no text, read as an empty Value). Only
    /// strings are quoted when written back.
    /// </summary>
    public class JSONData : JSONNode
    {
        private string m_Data;
        private readonly bool m_IsString;

        public JSONData(string aData, bool aIsString)
        {
            m_Data = aData;
            m_IsString = aIsString;
        }

        /// <summary>
        /// Setting Value keeps m_IsString, so a number node given new text still writes unquoted.
        /// Setting null makes it write null.
        /// </summary>
        public override string Value { get { return m_Data ?? ""; } set { m_Data = value; } }

        public override string ToString()
        {
            if (m_Data == null)
                return "null";
            return m_IsString ? "\"" + Escape(m_Data) + "\"" : m_Data;
        }
    }

    /// <summary>
    /// Stands where a read found no node: it reads as empty.
    /// </summary>
    public class JSONLazyCreator : JSONNode
    {
        public JSONLazyCreator(JSONNode aParent)
        {
        }

        public JSONLazyCreator(JSONNode aParent, string aKey)
        {
        }
    }
}
