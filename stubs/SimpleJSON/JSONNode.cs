// Stand-in for the SimpleJSON library (can't be had here), written from its callers: the node base class,
// the lazy node and JSON.Parse. foreach over a node gives its children, ChildsWithKeys the key/child pairs.
// A missing key or index reads as a lazy node that == null and reads as "", 0, false; writing to it (or an
// As* read) creates the key in its parent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public enum JSONNodeType { Array = 1, Object = 2, String = 3, Number = 4, NullValue = 5, Boolean = 6, None = 7 }

    public abstract class JSONNode : IEnumerable
    {
        static readonly KeyValuePair<string, JSONNode>[] none = new KeyValuePair<string, JSONNode>[0];

        public abstract JSONNodeType Tag { get; }

        // A key or index on a node that holds none reads as a lazy node that belongs nowhere.
        public virtual JSONNode this[string key] { get { return new JSONLazyCreator(null, key); } set { } }
        /// <summary>
        /// SimpleJSON itself returns C# null from both base indexers, so indexing a string, number,
        /// bool or null node there gives null and a second index throws. Here it gives a lazy node
        /// with no parent, which == null, reads as "" and keeps nothing written to it.
        /// </summary>
        public virtual JSONNode this[int index] { get { return new JSONLazyCreator(null, null); } set { } }

        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual bool IsNull { get { return false; } }

        public virtual void Add(string key, JSONNode item) { }
        public void Add(JSONNode item) { Add(null, item); }

        public virtual IEnumerable<KeyValuePair<string, JSONNode>> ChildsWithKeys { get { return none; } }
        public IEnumerable<JSONNode> Children { get { return ChildsWithKeys.Select(p => p.Value); } }
        public IEnumerator<JSONNode> GetEnumerator() { return Children.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public virtual double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }
        public virtual int AsInt { get { return (int)AsDouble; } }
        public virtual float AsFloat { get { return (float)AsDouble; } }
        public virtual long AsLong
        {
            get
            {
                long l;
                // When Value is not integer text, this stub truncates its double reading, so "2.5"
                // gives 2 here; SimpleJSON gives 0 for anything long.TryParse rejects.
                return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long)AsDouble;
            }
        }
        public virtual ulong AsULong
        {
            get
            {
                ulong l;
                // Same fallback as AsLong: "2.5" gives 2 here, while SimpleJSON gives 0.
                return ulong.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (ulong)AsDouble;
            }
        }
        public virtual bool AsBool
        {
            get
            {
                bool b;
                double d;
                if (bool.TryParse(Value, out b)) return b;
                // The numeric step is the stub's own, so "0" or "0.0" reads false here.
                // SimpleJSON, after bool.TryParse, returns true for any non-empty text, so "0"
                // reads true there.
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                return Value != "";
            }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONObject AsObject { get { return this as JSONObject; } }

        // Compact text: no spaces or line breaks.
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        // What a container stores for a value: C# null and null-like nodes become JSONNull, a lazy
        // node that was already made stands for the node it made.
        internal virtual JSONNode Stored { get { return this; } }

        static bool NullLike(object o)
        {
            var n = o as JSONNode;
            return o == null || (n is not null && (n.Stored is JSONNull || n.Stored is JSONLazyCreator));
        }

        internal static JSONNode ToStored(JSONNode n) { return NullLike(n) ? JSONNull.Instance : n.Stored; }

        public static bool operator ==(JSONNode a, object b)
        {
            if (NullLike(a) || NullLike(b)) return NullLike(a) && NullLike(b);
            var nb = b as JSONNode;
            return ReferenceEquals(a.Stored, nb is not null ? nb.Stored : b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static implicit operator JSONNode(string s) { return s == null ? JSONNull.Instance : new JSONString(s); }
        public static implicit operator JSONNode(int n) { return new JSONNumber(n); }
        public static implicit operator JSONNode(long n) { return new JSONNumber(n); }
        public static implicit operator JSONNode(float n) { return new JSONNumber(n); }
        public static implicit operator JSONNode(double n) { return new JSONNumber(n); }
        public static implicit operator JSONNode(bool b) { return new JSONBool(b); }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator int(JSONNode d) { return d == null ? 0 : d.AsInt; }
        public static implicit operator long(JSONNode d) { return d == null ? 0L : d.AsLong; }
        public static implicit operator float(JSONNode d) { return d == null ? 0f : d.AsFloat; }
        public static implicit operator double(JSONNode d) { return d == null ? 0.0 : d.AsDouble; }
        public static implicit operator bool(JSONNode d) { return d == null ? false : d.AsBool; }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    // The node a missing key or index reads as. It makes its node on the first write (or As* read),
    // puts it into the parent under its key (appends it if it has no key) and from then on stands for it.
    internal sealed class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        JSONNode made;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        bool Made { get { return (object)made != null; } }

        T Make<T>(T node) where T : JSONNode
        {
            if (!Made)
            {
                made = node;
                if ((object)parent != null) parent.Add(key, node);
            }
            return made as T;
        }

        internal override JSONNode Stored { get { return made ?? this; } }
        public override JSONNodeType Tag { get { return Made ? made.Tag : JSONNodeType.None; } }

        public override JSONNode this[string k]
        {
            get { return Made ? made[k] : new JSONLazyCreator(this, k); }
            set { (made ?? Make(new JSONObject()))[k] = value; }
        }
        public override JSONNode this[int index]
        {
            get { return Made ? made[index] : new JSONLazyCreator(this, null); }
            set { (made ?? Make(new JSONArray()))[index] = value; }
        }

        public override string Value
        {
            get { return Made ? made.Value : ""; }
            set { if (Made) made.Value = value; else Make(new JSONString(value)); }
        }
        public override int Count { get { return Made ? made.Count : 0; } }
        public override bool IsNull { get { return Made && made.IsNull; } }

        public override void Add(string k, JSONNode item)
        {
            if (Made) made.Add(k, item);
            else if (k == null) Make(new JSONArray()).Add(item);
            else Make(new JSONObject()).Add(k, item);
        }
        public override IEnumerable<KeyValuePair<string, JSONNode>> ChildsWithKeys
        {
            get { return Made ? made.ChildsWithKeys : base.ChildsWithKeys; }
        }

        public override double AsDouble { get { return (made ?? Make(new JSONNumber(0))).AsDouble; } }
        public override int AsInt { get { return (made ?? Make(new JSONNumber(0))).AsInt; } }
        public override float AsFloat { get { return (made ?? Make(new JSONNumber(0))).AsFloat; } }
        public override long AsLong { get { return (made ?? Make(new JSONNumber(0))).AsLong; } }
        public override ulong AsULong { get { return (made ?? Make(new JSONNumber(0))).AsULong; } }
        public override bool AsBool { get { return (made ?? Make(new JSONBool(false))).AsBool; } }
        public override JSONArray AsArray { get { return (made ?? Make(new JSONArray())).AsArray; } }
        public override JSONObject AsObject { get { return (made ?? Make(new JSONObject())).AsObject; } }

        public override string ToString() { return Made ? made.ToString() : ""; }

        internal override void Write(StringBuilder sb) { (made ?? JSONNull.Instance).Write(sb); }
    }

    public static class JSON
    {
        // Blank text parses to null; text that is not JSON throws a FormatException.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            int pos = 0;
            JSONNode node = ParseValue(text, ref pos);
            SkipSpace(text, ref pos);
            if (pos < text.Length) throw Error(text, pos);
            return node;
        }

        static Exception Error(string text, int pos)
        {
            return new FormatException("JSON parse error at " + pos + ": " + text.Substring(pos, Math.Min(20, text.Length - pos)));
        }

        static void SkipSpace(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        static void Expect(string text, ref int pos, char c)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length || text[pos] != c) throw Error(text, pos);
            pos++;
        }

        static JSONNode ParseValue(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length) throw Error(text, pos);
            char c = text[pos];
            if (c == '{')
            {
                var obj = new JSONObject();
                pos++;
                SkipSpace(text, ref pos);
                if (pos < text.Length && text[pos] == '}') { pos++; return obj; }
                while (true)
                {
                    SkipSpace(text, ref pos);
                    if (pos >= text.Length || text[pos] != '"') throw Error(text, pos);
                    string key = ParseString(text, ref pos);
                    Expect(text, ref pos, ':');
                    obj.Add(key, ParseValue(text, ref pos));
                    SkipSpace(text, ref pos);
                    if (pos < text.Length && text[pos] == ',') { pos++; continue; }
                    Expect(text, ref pos, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                var arr = new JSONArray();
                pos++;
                SkipSpace(text, ref pos);
                if (pos < text.Length && text[pos] == ']') { pos++; return arr; }
                while (true)
                {
                    arr.Add(ParseValue(text, ref pos));
                    SkipSpace(text, ref pos);
                    if (pos < text.Length && text[pos] == ',') { pos++; continue; }
                    Expect(text, ref pos, ']');
                    return arr;
                }
            }
            if (c == '"') return new JSONString(ParseString(text, ref pos));
            int start = pos;
            while (pos < text.Length && ",:]}".IndexOf(text[pos]) < 0 && !char.IsWhiteSpace(text[pos])) pos++;
            string token = text.Substring(start, pos - start);
            double d;
            if (token == "true") return new JSONBool(true);
            if (token == "false") return new JSONBool(false);
            if (token == "null") return JSONNull.Instance;
            if (token.Length > 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new JSONNumber(d);
            // SimpleJSON itself reads an unquoted token that is not a number, true, false or null
            // as a string value, and it also takes true and false in any letter case. This stub
            // throws instead, so {"a":abc} and {"a":True} fail here.
            throw Error(text, start);
        }

        static string ParseString(string text, ref int pos)
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= text.Length) throw Error(text, pos);
                char c = text[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= text.Length) throw Error(text, pos);
                char e = text[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > text.Length) throw Error(text, pos);
                        sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }
    }
}
