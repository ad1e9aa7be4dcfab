// Stand-in for the JSONObject plugin (global class JSONObject): a real JSON parser and printer
// holding only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PluginStubs;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    Type type = Type.NULL;
    List<JSONObject> list;
    List<string> keys;
    string str;
    double n;
    bool b;

    public JSONObject() : this(Type.OBJECT) { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT) { list = new List<JSONObject>(); keys = new List<string>(); }
        else if (t == Type.ARRAY) list = new List<JSONObject>();
    }

    /// <summary>Parses JSON text; text that is not JSON gives a NULL object.</summary>
    public JSONObject(string json)
    {
        object tree;
        try { tree = string.IsNullOrWhiteSpace(json) ? null : JsonText.Parse(json); }
        catch (FormatException) { tree = null; }
        JSONObject parsed = FromTree(tree);
        type = parsed.type; list = parsed.list; keys = parsed.keys; str = parsed.str; n = parsed.n; b = parsed.b;
    }

    static JSONObject FromTree(object v)
    {
        switch (v)
        {
            case string s: return StringValue(s);
            case double d: return NumberValue(d);
            case bool bo: return BoolValue(bo);
            case List<KeyValuePair<string, object>> fields:
            {
                var o = new JSONObject(Type.OBJECT);
                foreach (var f in fields) o.AddField(f.Key, FromTree(f.Value));
                return o;
            }
            case List<object> items:
            {
                var a = new JSONObject(Type.ARRAY);
                foreach (object item in items) a.Add(FromTree(item));
                return a;
            }
            default: return new JSONObject(Type.NULL);
        }
    }

    static JSONObject StringValue(string s) { return s == null ? new JSONObject(Type.NULL) : new JSONObject(Type.STRING) { str = s }; }
    static JSONObject NumberValue(double d) { return new JSONObject(Type.NUMBER) { n = d }; }
    static JSONObject BoolValue(bool v) { return new JSONObject(Type.BOOL) { b = v }; }

    public int Count { get { return list == null ? 0 : list.Count; } }

    /// <summary>The field of that name, or null when there is none.</summary>
    public JSONObject this[string key]
    {
        get
        {
            if (type != Type.OBJECT) return null;
            int idx = keys.IndexOf(key);
            return idx < 0 ? null : list[idx];
        }
    }

    public JSONObject this[int index]
    {
        get { return list == null || index < 0 || index >= list.Count ? null : list[index]; }
    }

    void EnsureObject()
    {
        if (type != Type.OBJECT) { type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>(); }
    }

    void EnsureArray()
    {
        if (type != Type.ARRAY && type != Type.OBJECT) { type = Type.ARRAY; list = new List<JSONObject>(); }
    }

    public void AddField(string name, JSONObject value)
    {
        EnsureObject();
        keys.Add(name);
        list.Add(value ?? new JSONObject(Type.NULL));
    }
    public void AddField(string name, string value) { AddField(name, StringValue(value)); }
    public void AddField(string name, bool value) { AddField(name, BoolValue(value)); }
    public void AddField(string name, int value) { AddField(name, NumberValue(value)); }

    public void Add(JSONObject value)
    {
        EnsureArray();
        list.Add(value ?? new JSONObject(Type.NULL));
    }
    public void Add(string value) { Add(StringValue(value)); }

    public static explicit operator bool(JSONObject o) { return o.ToBool(); }

    public bool ToBool()
    {
        switch (type)
        {
            case Type.BOOL: return b;
            case Type.NUMBER: return n != 0;
            case Type.STRING: return string.Equals(str, "true", StringComparison.OrdinalIgnoreCase);
            default: return false;
        }
    }

    public int ToInt()
    {
        switch (type)
        {
            case Type.NUMBER: return (int)n;
            case Type.BOOL: return b ? 1 : 0;
            case Type.STRING:
                double d;
                return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            default: return 0;
        }
    }

    /// <summary>A string's own text without quotes; any other value as its JSON text.</summary>
    public string ToStringUnquoted()
    {
        return type == Type.STRING ? str : ToString();
    }

    /// <summary>Each field of an object as text: strings without quotes, other values as JSON.</summary>
    public Dictionary<string, string> ToDictionary()
    {
        // Every field is kept: nested objects and arrays become their JSON text, and bools become
        // "true" or "false". A non-object gives an empty dictionary. The plugin gives null for a
        // non-object and leaves out, with a warning, any field that is not a string, number or
        // bool.
        var d = new Dictionary<string, string>();
        if (type != Type.OBJECT) return d;
        for (int k = 0; k < list.Count; k++)
            d[keys[k]] = list[k].ToStringUnquoted();
        return d;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.NULL: sb.Append("null"); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NUMBER: sb.Append(JsonText.FormatNumber(n)); break;
            case Type.STRING: JsonText.Quote(sb, str); break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    list[k].Print(sb);
                }
                sb.Append(']');
                break;
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    JsonText.Quote(sb, keys[k]);
                    sb.Append(':');
                    list[k].Print(sb);
                }
                sb.Append('}');
                break;
        }
    }
}
