// Stand-in for Unity's PlayerPrefs: typed key/value pairs kept in one plain text file,
// PlayerPrefs.txt under Application.persistentDataPath. The file is read on first use (and again
// when that folder changes or after EngineLoop.Reset) and rewritten on every Set, Delete and Save.
// One line a key: type letter (i, f, s), tab, key, tab, value, with \, tab and newlines escaped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;
		static readonly object gate = new object ();

		static string FilePath {
			get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, object> Values {
			get {
				string path = FilePath;
				if (values != null && loadedFrom == path)
					return values;
				values = new Dictionary<string, object> ();
				loadedFrom = path;
				if (File.Exists (path))
					foreach (string line in File.ReadAllLines (path, Encoding.UTF8)) {
						string[] parts = line.Split ('\t');
						if (parts.Length != 3)
							continue;
						string key = Unescape (parts [1]), raw = Unescape (parts [2]);
						switch (parts [0]) {
						case "i":
							values [key] = int.Parse (raw, CultureInfo.InvariantCulture);
							break;
						case "f":
							values [key] = float.Parse (raw, CultureInfo.InvariantCulture);
							break;
						case "s":
							values [key] = raw;
							break;
						}
					}
				return values;
			}
		}

		internal static void ClearCache ()
		{
			lock (gate) {
				values = null;
				loadedFrom = null;
			}
		}

		static string Escape (string s)
		{
			return s.Replace ("\\", "\\\\").Replace ("\t", "\\t").Replace ("\n", "\\n").Replace ("\r", "\\r");
		}

		static string Unescape (string s)
		{
			var sb = new StringBuilder ();
			for (int i = 0; i < s.Length; i++) {
				char c = s [i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s [++i];
					sb.Append (n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else
					sb.Append (c);
			}
			return sb.ToString ();
		}

		static void Write ()
		{
			var sb = new StringBuilder ();
			foreach (KeyValuePair<string, object> kv in Values) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string raw = kv.Value is float f ? f.ToString ("R", CultureInfo.InvariantCulture)
					: Convert.ToString (kv.Value, CultureInfo.InvariantCulture);
				sb.Append (type).Append ('\t').Append (Escape (kv.Key)).Append ('\t').Append (Escape (raw)).Append ('\n');
			}
			string path = FilePath, temp = path + ".tmp";
			File.WriteAllText (temp, sb.ToString (), new UTF8Encoding (false));
			File.Move (temp, path, true);
		}

		/// <summary>
		/// Every Set, like DeleteKey and DeleteAll below, rewrites the whole file before returning,
		/// whereas Unity keeps changes in memory and writes them to disk on Save or when the
		/// application quits.
		/// </summary>
		static void Set (string key, object value)
		{
			lock (gate) {
				Values [key] = value;
				Write ();
			}
		}

		static T Get<T> (string key, T defaultValue)
		{
			lock (gate) {
				object v;
				return Values.TryGetValue (key, out v) && v is T t ? t : defaultValue;
			}
		}

		public static void SetInt (string key, int value)
		{
			Set (key, value);
		}

		public static void SetFloat (string key, float value)
		{
			Set (key, value);
		}

		public static void SetString (string key, string value)
		{
			Set (key, value ?? "");
		}

		public static int GetInt (string key)
		{
			return Get (key, 0);
		}

		public static int GetInt (string key, int defaultValue)
		{
			return Get (key, defaultValue);
		}

		public static float GetFloat (string key)
		{
			return Get (key, 0f);
		}

		public static float GetFloat (string key, float defaultValue)
		{
			return Get (key, defaultValue);
		}

		public static string GetString (string key)
		{
			return Get (key, "");
		}

		public static string GetString (string key, string defaultValue)
		{
			return Get (key, defaultValue);
		}

		public static bool HasKey (string key)
		{
			lock (gate)
				return Values.ContainsKey (key);
		}

		public static void DeleteKey (string key)
		{
			lock (gate) {
				if (Values.Remove (key))
					Write ();
			}
		}

		public static void DeleteAll ()
		{
			lock (gate) {
				Values.Clear ();
				Write ();
			}
		}

		/// <summary>
		/// Save here only writes the same contents again, since each change above has already been
		/// written to the file.
		/// </summary>
		public static void Save ()
		{
			lock (gate)
				Write ();
		}
	}
}
