// Stand-in for Facebook.MiniJSON (the JSON helper shipped with the Facebook SDK): only
// Json.Deserialize, which the game calls. Objects give Dictionary<string, object>, arrays
// List<object>, numbers double.
using System;
using System.Collections.Generic;
using PluginStubs;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>The value of JSON text, or null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            try { return FromTree(JsonText.Parse(json)); }
            catch (FormatException) { return null; }
        }

        static object FromTree(object v)
        {
            if (v is List<KeyValuePair<string, object>> fields)
            {
                var dict = new Dictionary<string, object>();
                foreach (var f in fields) dict[f.Key] = FromTree(f.Value);
                return dict;
            }
            if (v is List<object> items)
            {
                var list = new List<object>(items.Count);
                foreach (object item in items) list.Add(FromTree(item));
                return list;
            }
            return v;
        }
    }
}
