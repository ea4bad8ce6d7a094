// Stand-in for SimpleJSON (the project's customised copy in Pathfinding.Serialization.JsonFx): a JSON DOM read and printed with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    /// <summary>
    /// A JSON value. Reading a key or index that is not there gives a "missing" node that compares
    /// equal to null and reads as defaults (0, false, null string, empty array).
    /// JSON null reads the same way.
    /// </summary>
    public class JSONNode : IEnumerable<JSONNode>
    {
        internal JSONNode() { }

        // True for a missing key/index and for a JSON null.
        internal virtual bool IsNullish { get { return false; } }

        internal static JSONNode Missing() { return new JSONMissing(); }

        public virtual JSONNode this[string aKey]
        {
            // Assigning through a missing node is dropped here, including nested sets such as
            // node["a"]["b"] = x; SimpleJSON's lazy creator would add the new value to its parent.
            get { return Missing(); }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return Missing(); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count { get { return 0; } }

        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        public virtual JSONArray AsArray { get { return null; } }

        public virtual JSONClass AsObject { get { return null; } }

        public virtual int AsInt
        {
            get
            {
                string s = Value;
                int v;
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
                double d;
                // A number with a fraction or exponent is parsed as a double and truncated toward
                // zero, so "3.7" gives 3 and "1e3" gives 1000; SimpleJSON's AsInt gives 0 for any
                // text that int.TryParse rejects.
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
                return 0;
            }
        }

        public virtual long AsInt64
        {
            get
            {
                string s = Value;
                long v;
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (long)d;
                return 0;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                string s = Value;
                bool v;
                if (bool.TryParse(s, out v)) return v;
                double d;
                // A number reads true when it is non-zero, and any other text reads false, so "0"
                // and "yes" both give false; SimpleJSON's AsBool gives true for any non-empty text
                // that bool.TryParse rejects.
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                return false;
            }
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal virtual void WriteTo(StringBuilder sb) { }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(JsonConvert.ToString(s));
        }

        public static implicit operator string(JSONNode d)
        {
            return (d == null) ? null : d.Value;
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? (JSONNode)new JSONNull() : new JSONData(s, JSONData.Kind.String);
        }

        private static bool IsNullLike(object o)
        {
            if (ReferenceEquals(o, null)) return true;
            JSONNode n = o as JSONNode;
            return !ReferenceEquals(n, null) && n.IsNullish;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = ReferenceEquals(a, null) || a.IsNullish;
            bool bn = IsNullLike(b);
            if (an || bn) return an && bn;
            return false;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read()) return null;
                JSONNode root = ReadValue(reader);
                if (reader.Read())
                {
                    throw new Exception("JSON Parse: unexpected text after the value at " + reader.Path);
                }
                return root;
            }
        }

        private static JSONNode ReadValue(JsonTextReader reader)
        {
            while (reader.TokenType == JsonToken.Comment)
            {
                if (!reader.Read()) throw new Exception("JSON Parse: unexpected end");
            }
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                {
                    JSONClass obj = new JSONClass();
                    while (true)
                    {
                        if (!reader.Read()) throw new Exception("JSON Parse: unexpected end");
                        if (reader.TokenType == JsonToken.Comment) continue;
                        if (reader.TokenType == JsonToken.EndObject) break;
                        string key = (string)reader.Value;
                        if (!reader.Read()) throw new Exception("JSON Parse: unexpected end");
                        obj[key] = ReadValue(reader);
                    }
                    return obj;
                }
                case JsonToken.StartArray:
                {
                    JSONArray arr = new JSONArray();
                    while (true)
                    {
                        if (!reader.Read()) throw new Exception("JSON Parse: unexpected end");
                        if (reader.TokenType == JsonToken.Comment) continue;
                        if (reader.TokenType == JsonToken.EndArray) break;
                        arr.Add(ReadValue(reader));
                    }
                    return arr;
                }
                case JsonToken.String:
                    return new JSONData((string)reader.Value, JSONData.Kind.String);
                case JsonToken.Integer:
                    return new JSONData(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), JSONData.Kind.Number);
                case JsonToken.Float:
                    return new JSONData(((double)reader.Value).ToString("R", CultureInfo.InvariantCulture), JSONData.Kind.Number);
                case JsonToken.Boolean:
                    return new JSONData((bool)reader.Value ? "true" : "false", JSONData.Kind.Bool);
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return new JSONNull();
                default:
                    throw new Exception("JSON Parse: unexpected token " + reader.TokenType + " at " + reader.Path);
            }
        }
    }

    /// <summary>A string, number or bool value.</summary>
    public class JSONData : JSONNode
    {
        internal enum Kind { String, Number, Bool }

        private string m_Data;
        private Kind m_Kind;

        internal JSONData(string aData, Kind aKind)
        {
            m_Data = aData;
            m_Kind = aKind;
        }

        public override string Value
        {
            get { return m_Data; }
            set { m_Data = value; m_Kind = Kind.String; }
        }

        internal override void WriteTo(StringBuilder sb)
        {
            if (m_Kind == Kind.String) WriteString(sb, m_Data);
            else sb.Append(m_Data);
        }
    }

    /// <summary>JSON null: compares equal to null, reads as defaults.</summary>
    internal class JSONNull : JSONNode
    {
        internal override bool IsNullish { get { return true; } }
        public override JSONArray AsArray { get { return new JSONArray(true); } }
        public override JSONClass AsObject { get { return new JSONClass(true); } }
        internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }
    }

    /// <summary>What a missing key or index reads as.</summary>
    internal class JSONMissing : JSONNode
    {
        internal override bool IsNullish { get { return true; } }
        /// <summary>
        /// The array returned is detached, so items added to it never reach the parent, whereas
        /// SimpleJSON's lazy creator inserts the new array under the missing key.
        /// </summary>
        public override JSONArray AsArray { get { return new JSONArray(true); } }
        public override JSONClass AsObject { get { return new JSONClass(true); } }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();
        private readonly bool m_Missing;

        public JSONArray() { }

        // An empty stand-in array read from a missing node: compares equal to null.
        internal JSONArray(bool missing) { m_Missing = missing; }

        internal override bool IsNullish { get { return m_Missing; } }

        public override JSONArray AsArray { get { return this; } }

        public override JSONNode this[int aIndex]
        {
            get { return (aIndex >= 0 && aIndex < m_List.Count) ? m_List[aIndex] : Missing(); }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
                else m_List[aIndex] = value;
            }
        }

        public override int Count { get { return m_List.Count; } }

        public override IEnumerable<JSONNode> Children { get { return m_List; } }

        public void Add(JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        internal override void WriteTo(StringBuilder sb)
        {
            if (m_Missing) return;
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteNode(sb, m_List[i]);
            }
            sb.Append(']');
        }

        internal static void WriteNode(StringBuilder sb, JSONNode n)
        {
            if (ReferenceEquals(n, null) || n is JSONMissing) sb.Append("null");
            else n.WriteTo(sb);
        }
    }

    /// <summary>A JSON object (keys keep their order).</summary>
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();
        private readonly Dictionary<string, int> m_Index = new Dictionary<string, int>();
        private readonly bool m_Missing;

        public JSONClass() { }

        internal JSONClass(bool missing) { m_Missing = missing; }

        internal override bool IsNullish { get { return m_Missing; } }

        public override JSONClass AsObject { get { return this; } }

        public override JSONNode this[string aKey]
        {
            get
            {
                int i;
                return (aKey != null && m_Index.TryGetValue(aKey, out i)) ? m_Items[i].Value : Missing();
            }
            set
            {
                int i;
                if (m_Index.TryGetValue(aKey, out i)) m_Items[i] = new KeyValuePair<string, JSONNode>(aKey, value);
                else
                {
                    m_Index[aKey] = m_Items.Count;
                    m_Items.Add(new KeyValuePair<string, JSONNode>(aKey, value));
                }
            }
        }

        public override JSONNode this[int aIndex]
        {
            get { return (aIndex >= 0 && aIndex < m_Items.Count) ? m_Items[aIndex].Value : Missing(); }
            // Writing by index on an object is ignored; SimpleJSON's JSONClass replaces the value
            // of the key at that position.
            set { }
        }

        public override int Count { get { return m_Items.Count; } }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> kv in m_Items) yield return kv.Value;
            }
        }

        // foreach (KeyValuePair<string, JSONNode> kv in node.AsObject)
        public new IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator<KeyValuePair<string, JSONNode>> IEnumerable<KeyValuePair<string, JSONNode>>.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            if (m_Missing) return;
            sb.Append('{');
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, m_Items[i].Key);
                sb.Append(':');
                JSONArray.WriteNode(sb, m_Items[i].Value);
            }
            sb.Append('}');
        }
    }
}
