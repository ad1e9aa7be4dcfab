// Stand-in for Unity's Resources. A TextAsset is read from the Resources folder beside the program
// (the build copies src/Resources there): <path>.json, .txt, .bytes or the bare name; missing gives
// null. Any other type (Sprite, Texture2D, AudioClip...) is a blank placeholder of that type named
// after the path; a GameObject (or component) is a placeholder prefab.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] extensions = { ".json", ".txt", ".bytes", "" };

		static TextAsset LoadText (string path)
		{
			string root = Path.Combine (AppContext.BaseDirectory, "Resources");
			foreach (string ext in extensions) {
				string file = Path.Combine (root, path + ext);
				if (File.Exists (file))
					return new TextAsset (File.ReadAllBytes (file)) { name = Path.GetFileName (path) };
			}
			return null;
		}

		public static Object Load (string path)
		{
			return LoadText (path);
		}

		public static T Load<T> (string path) where T : Object
		{
			return (T)Load (path, typeof(T));
		}

		public static Object Load (string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == typeof(TextAsset) || type == typeof(Object))
				return LoadText (path);
			string name = Path.GetFileName (path);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom (type)) {
				var go = new GameObject (name);
				if (type != typeof(GameObject))
					go.AddComponentInternal (type, false);
				EngineLoop.MakePrefab (go);
				return type == typeof(GameObject) ? go : go.GetComponent (type);
			}
			Object placeholder;
			try {
				placeholder = (Object)Activator.CreateInstance (type, true);
			} catch (MissingMethodException) {
				placeholder = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject (type);
			}
			placeholder.name = name;
			return placeholder;
		}
	}
}
