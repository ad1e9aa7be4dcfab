// Stand-in for the SimpleJSON plugin (namespace SimpleJSON: JSON.Parse and JSONNode): a real JSON
// parser with only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PluginStubs;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    /// <summary>
    /// One parsed value. A missing field or index gives an empty node (not null), whose AsInt is 0
    /// and AsBool false, and whose own fields are empty nodes too.
    /// </summary>
    public class JSONNode
    {
        readonly object value; // string, double, bool, null, or the containers below
        readonly Dictionary<string, JSONNode> fields;
        readonly List<string> order;
        readonly List<JSONNode> items;
        readonly bool missing;

        JSONNode(object value, bool missing)
        {
            this.value = value;
            this.missing = missing;
            if (value is List<KeyValuePair<string, object>> f)
            {
                fields = new Dictionary<string, JSONNode>();
                order = new List<string>();
                foreach (var kv in f)
                {
                    if (!fields.ContainsKey(kv.Key)) order.Add(kv.Key);
                    fields[kv.Key] = new JSONNode(kv.Value, false);
                }
            }
            else if (value is List<object> l)
            {
                items = new List<JSONNode>();
                foreach (object o in l) items.Add(new JSONNode(o, false));
            }
        }

        static JSONNode Missing() { return new JSONNode(null, true); }

        /// <summary>Parses JSON text; text that is not JSON gives null.</summary>
        public static JSONNode Parse(string aJSON)
        {
            try { return new JSONNode(JsonText.Parse(aJSON), false); }
            catch (FormatException) { return null; }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                return fields != null && aKey != null && fields.TryGetValue(aKey, out n) ? n : Missing();
            }
        }

        public JSONNode this[int aIndex]
        {
            get { return items != null && aIndex >= 0 && aIndex < items.Count ? items[aIndex] : Missing(); }
        }

        public int AsInt
        {
            get
            {
                if (value is double d) return (int)d;
                if (value is bool b) return b ? 1 : 0;
                double parsed;
                return value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? (int)parsed : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                if (value is bool b) return b;
                if (value is double d) return d != 0;
                return value is string s && string.Equals(s.Trim(), "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The node as JSON text (a string in quotes); an empty node gives "".</summary>
        public override string ToString()
        {
            if (missing) return "";
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            if (fields != null)
            {
                sb.Append('{');
                for (int i = 0; i < order.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    JsonText.Quote(sb, order[i]);
                    sb.Append(':');
                    fields[order[i]].Write(sb);
                }
                sb.Append('}');
            }
            else if (items != null)
            {
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    items[i].Write(sb);
                }
                sb.Append(']');
            }
            else if (value is string s) JsonText.Quote(sb, s);
            else if (value is double d) sb.Append(JsonText.FormatNumber(d));
            else if (value is bool b) sb.Append(b ? "true" : "false");
            else sb.Append("null");
        }
    }
}
