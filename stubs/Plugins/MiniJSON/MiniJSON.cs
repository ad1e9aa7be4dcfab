// Stand-in for the MiniJSON plugin (global class MiniJSON, jsonEncode/jsonDecode): a real JSON
// parser and printer. Objects decode to Hashtable, arrays to ArrayList, whole numbers to long (the game's
// `foreach (long id in ...)` reads them so), other numbers to double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PluginStubs;

public static class MiniJSON
{
    /// <summary>
    /// JSON text of a dictionary, list, string, number, bool or null (an enum as its number, any
    /// other value as its ToString text).
    /// </summary>
    public static string jsonEncode(object json)
    {
        var sb = new StringBuilder();
        Write(json, sb);
        return sb.ToString();
    }

    /// <summary>The value of JSON text, or null when the text is not JSON.</summary>
    public static object jsonDecode(string json)
    {
        try { return FromTree(JsonText.Parse(json)); }
        catch (FormatException) { return null; }
    }

    internal static object FromTree(object v)
    {
        switch (v)
        {
            case List<KeyValuePair<string, object>> fields:
            {
                var table = new Hashtable();
                foreach (var f in fields) table[f.Key] = FromTree(f.Value);
                return table;
            }
            case List<object> items:
            {
                var array = new ArrayList(items.Count);
                foreach (object item in items) array.Add(FromTree(item));
                return array;
            }
            case double d when d == Math.Floor(d) && Math.Abs(d) < 9e18: return (long)d;
            default: return v;
        }
    }

    static void Write(object v, StringBuilder sb)
    {
        switch (v)
        {
            case null: sb.Append("null"); return;
            case string s: JsonText.Quote(sb, s); return;
            case char c: JsonText.Quote(sb, c.ToString()); return;
            case bool bo: sb.Append(bo ? "true" : "false"); return;
            case float f: sb.Append(float.IsNaN(f) || float.IsInfinity(f) ? "null" : f.ToString("R", CultureInfo.InvariantCulture)); return;
            case double d: sb.Append(JsonText.FormatNumber(d)); return;
            case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); return;
            case Enum e: sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture)); return;
            case IConvertible ic when IsInteger(v): sb.Append(ic.ToString(CultureInfo.InvariantCulture)); return;
            case IDictionary dict:
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    JsonText.Quote(sb, entry.Key.ToString());
                    sb.Append(':');
                    Write(entry.Value, sb);
                }
                sb.Append('}');
                return;
            }
            case IEnumerable list:
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(item, sb);
                }
                sb.Append(']');
                return;
            }
            default:
                JsonText.Quote(sb, v.ToString());
                return;
        }
    }

    static bool IsInteger(object v)
    {
        return v is int || v is long || v is short || v is byte || v is sbyte || v is uint || v is ulong || v is ushort;
    }
}
