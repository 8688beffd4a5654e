// Stand-in for the SimpleJSON library (can't be had here), written from its callers: the node kinds.
// Objects keep their keys in insertion order; numbers are doubles written with the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public class JSONObject : JSONNode
    {
        readonly OrderedDictionary<string, JSONNode> dict = new OrderedDictionary<string, JSONNode>();

        public override JSONNodeType Tag { get { return JSONNodeType.Object; } }

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return dict.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
            }
            set { dict[key] = ToStored(value); }
        }

        public override int Count { get { return dict.Count; } }

        // Without a key the item gets a fresh unique one.
        public override void Add(string key, JSONNode item)
        {
            dict[key ?? Guid.NewGuid().ToString()] = ToStored(item);
        }

        public override IEnumerable<KeyValuePair<string, JSONNode>> ChildsWithKeys { get { return dict; } }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var pair in dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

        // An index past the end reads as a lazy node that appends when written to.
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(this, null); }
            set
            {
                if (index >= 0 && index < list.Count) list[index] = ToStored(value);
                else Add(null, value);
            }
        }

        public override int Count { get { return list.Count; } }

        public override void Add(string key, JSONNode item) { list.Add(ToStored(item)); }

        public override IEnumerable<KeyValuePair<string, JSONNode>> ChildsWithKeys
        {
            get { return list.Select(n => new KeyValuePair<string, JSONNode>(null, n)); }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        string data;

        public JSONString(string data) { this.data = data; }

        public override JSONNodeType Tag { get { return JSONNodeType.String; } }
        public override string Value { get { return data; } set { data = value; } }

        internal override void Write(StringBuilder sb) { WriteString(sb, data); }
    }

    public class JSONNumber : JSONNode
    {
        double data;

        public JSONNumber(double data) { this.data = data; }

        public override JSONNodeType Tag { get { return JSONNodeType.Number; } }

        // Whole numbers are written without exponent or fraction, the rest in the shortest round-trip form.
        public override string Value
        {
            get
            {
                if (data == Math.Floor(data) && Math.Abs(data) < 1e17) return ((long)data).ToString(CultureInfo.InvariantCulture);
                return data.ToString("R", CultureInfo.InvariantCulture);
            }
            // A value that does not parse sets the number to 0 here, because TryParse clears its
            // out argument. SimpleJSON parses into a local and keeps the old number.
            set { double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out data); }
        }

        public override double AsDouble { get { return data; } }
        public override int AsInt { get { return (int)data; } }
        public override float AsFloat { get { return (float)data; } }
        public override long AsLong { get { return (long)data; } }
        public override ulong AsULong { get { return (ulong)data; } }
        public override bool AsBool { get { return data != 0; } }

        internal override void Write(StringBuilder sb) { sb.Append(Value); }
    }

    public class JSONBool : JSONNode
    {
        bool data;

        public JSONBool(bool data) { this.data = data; }

        public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }
        /// <summary>
        /// The same holds for text that is neither true nor false: the flag becomes false here,
        /// while SimpleJSON keeps the old value.
        /// </summary>
        public override string Value { get { return data ? "true" : "false"; } set { bool.TryParse(value, out data); } }
        public override bool AsBool { get { return data; } }

        internal override void Write(StringBuilder sb) { sb.Append(Value); }
    }

    // The JSON null. It == null like a missing key, but it is a value that a container holds.
    public class JSONNull : JSONNode
    {
        internal static readonly JSONNull Instance = new JSONNull();

        public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }
        public override string Value { get { return "null"; } set { } }
        public override bool IsNull { get { return true; } }
        public override bool AsBool { get { return false; } }

        internal override void Write(StringBuilder sb) { sb.Append("null"); }
    }
}
