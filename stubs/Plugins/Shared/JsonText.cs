// Not a vendor's API: the JSON reader and writer helpers shared by the stand-ins of JSONObject,
// MiniJSON, SimpleJSON and Facebook.MiniJSON in this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PluginStubs
{
    internal static class JsonText
    {
        /// <summary>
        /// Reads JSON text: an object gives a List of KeyValuePair (in order), an array a List of
        /// object, a number a double, then string, bool or null. Throws FormatException on bad text.
        /// </summary>
        public static object Parse(string text)
        {
            var r = new Reader(text ?? "");
            object v = r.ReadValue();
            r.SkipWs();
            if (!r.AtEnd) throw new FormatException("JSON: trailing text at " + r.Pos);
            return v;
        }

        public static string FormatNumber(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) return "null";
            if (d == Math.Floor(d) && Math.Abs(d) < 1e18) return ((long)d).ToString(CultureInfo.InvariantCulture);
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        public static void Quote(StringBuilder sb, string s)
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
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static string Quote(string s)
        {
            var sb = new StringBuilder();
            Quote(sb, s);
            return sb.ToString();
        }

        sealed class Reader
        {
            readonly string s;
            int pos;
            public Reader(string text) { s = text; }
            public int Pos { get { return pos; } }
            public bool AtEnd { get { return pos >= s.Length; } }
            public void SkipWs() { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }

            char Next()
            {
                if (pos >= s.Length) throw new FormatException("JSON: unexpected end");
                return s[pos++];
            }

            char PeekNonWs()
            {
                SkipWs();
                if (pos >= s.Length) throw new FormatException("JSON: unexpected end");
                return s[pos];
            }

            void Expect(string word)
            {
                if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) throw new FormatException("JSON: expected " + word + " at " + pos);
                pos += word.Length;
            }

            public object ReadValue()
            {
                char c = PeekNonWs();
                switch (c)
                {
                    case '{':
                    {
                        pos++;
                        var fields = new List<KeyValuePair<string, object>>();
                        if (PeekNonWs() == '}') { pos++; return fields; }
                        while (true)
                        {
                            if (PeekNonWs() != '"') throw new FormatException("JSON: expected a key at " + pos);
                            pos++;
                            string key = ReadStringBody();
                            if (PeekNonWs() != ':') throw new FormatException("JSON: expected ':' at " + pos);
                            pos++;
                            fields.Add(new KeyValuePair<string, object>(key, ReadValue()));
                            char d = PeekNonWs(); pos++;
                            if (d == '}') return fields;
                            if (d != ',') throw new FormatException("JSON: expected ',' or '}' at " + (pos - 1));
                        }
                    }
                    case '[':
                    {
                        pos++;
                        var items = new List<object>();
                        if (PeekNonWs() == ']') { pos++; return items; }
                        while (true)
                        {
                            items.Add(ReadValue());
                            char d = PeekNonWs(); pos++;
                            if (d == ']') return items;
                            if (d != ',') throw new FormatException("JSON: expected ',' or ']' at " + (pos - 1));
                        }
                    }
                    case '"': pos++; return ReadStringBody();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default:
                    {
                        int start = pos;
                        while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
                        double num;
                        if (pos == start || !double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                            throw new FormatException("JSON: bad value at " + start);
                        return num;
                    }
                }
            }

            string ReadStringBody()
            {
                var sb = new StringBuilder();
                while (true)
                {
                    char c = Next();
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = Next();
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code;
                            if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                throw new FormatException("JSON: bad \\u escape at " + pos);
                            sb.Append((char)code);
                            pos += 4;
                            break;
                        default: throw new FormatException("JSON: bad escape at " + (pos - 1));
                    }
                }
            }
        }
    }
}
