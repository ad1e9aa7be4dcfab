// Stand-in for Unity's Object: the base of every engine object. A name; Instantiate clones a
// GameObject tree with its components and field values (references inside the tree point to the
// clones); Destroy at the end of the frame (or after a delay); DontDestroyOnLoad; FindObjectOfType(s)
// over active objects; and == null is true for a destroyed object, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public override string ToString ()
		{
			return (name ?? "") + " (" + GetType ().FullName + ")";
		}

		public static bool operator == (Object a, Object b)
		{
			bool aNull = ReferenceEquals (a, null) || a.destroyed;
			bool bNull = ReferenceEquals (b, null) || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool (Object o)
		{
			return o != null;
		}

		public override bool Equals (object other)
		{
			if (other == null)
				return destroyed;
			return ReferenceEquals (this, other);
		}

		public override int GetHashCode ()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode (this);
		}

		public static T Instantiate<T> (T original) where T : Object
		{
			return (T)Cloner.Clone (original);
		}

		public static Object Instantiate (Object original)
		{
			return Cloner.Clone (original);
		}

		public static void Destroy (Object obj)
		{
			Destroy (obj, 0f);
		}

		public static void Destroy (Object obj, float t)
		{
			if (obj == null)
				return;
			EngineLoop.ScheduleDestroy (obj, t);
		}

		public static void DestroyImmediate (Object obj)
		{
			if (obj == null)
				return;
			EngineLoop.DestroyNow (obj);
		}

		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
				return;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return (T)FindObjectOfType (typeof(T));
		}

		public static Object FindObjectOfType (Type type)
		{
			foreach (Object o in Search (type))
				return o;
			return null;
		}

		/// <summary>Objects of the type on active in-scene GameObjects, in creation order.</summary>
		static IEnumerable<Object> Search (Type type)
		{
			List<GameObject> all = EngineLoop.objects;
			bool gameObjects = type.IsAssignableFrom (typeof(GameObject));
			for (int i = 0; i < all.Count; i++) {
				GameObject go = all [i];
				if (go.destroyed || go.isPrefab || !go.activeInHierarchy)
					continue;
				if (gameObjects)
					yield return go;
				for (int j = 0; j < go.components.Count; j++) {
					Component c = go.components [j];
					if (!c.destroyed && type.IsInstanceOfType (c))
						yield return c;
				}
			}
		}

		public static T[] FindObjectsOfType<T> () where T : Object
		{
			return (T[])FindObjectsOfType (typeof(T));
		}

		/// <summary>The array's element type is the requested type, so `as Nation[]` works as in Unity.</summary>
		public static Object[] FindObjectsOfType (Type type)
		{
			var found = Search (type).ToList ();
			Array result = Array.CreateInstance (type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue (found [i], i);
			return (Object[])result;
		}
	}
}
