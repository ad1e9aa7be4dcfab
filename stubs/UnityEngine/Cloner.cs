// Part of the engine stand-in (no Unity counterpart): the copying behind Object.Instantiate. A
// GameObject (or a component's GameObject) is copied with its whole tree: names (the root gets
// "(Clone)"), tags, active flags, transform values and every component. A script's serialized
// fields are copied (see Serialized), an engine component's fields all; references to objects
// inside the tree, and listeners wired to its scripts, point to the copies, others stay; arrays,
// lists and serializable classes are copied deep. The copy is placed at the original's world
// position with no parent, then its scripts get Awake/OnEnable (Start next frame). Any other
// Object is copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		const int MaxNesting = 10;
		static readonly object Skip = new object ();

		internal static Object Clone (Object original)
		{
			if (ReferenceEquals (original, null) || original.destroyed)
				throw new ArgumentException ("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return CloneTree (go, null);
			if (original is Component c)
				return (Object)CloneTree (c.gameObject, c);
			var map = new Dictionary<object, object> (ReferenceEqualityComparer.Instance);
			object copy = CopyObject (original, map, 0);
			((Object)copy).name = original.name + "(Clone)";
			return (Object)copy;
		}

		static Object CloneTree (GameObject original, Component wanted)
		{
			var map = new Dictionary<object, object> (ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component from, Component to)> ();
			GameObject root = CreateCopy (original, null, map, pairs);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = original.transform.position;
			root.transform.localRotation = original.transform.rotation;
			foreach (var (from, to) in pairs) {
				CopyFields (from, to, from.GetType (), map, 0);
				if (from is Behaviour fb && to is Behaviour tb)
					tb.enabledFlag = fb.enabledFlag;
			}
			if (root.activeInHierarchy)
				foreach (GameObject g in root.Subtree (false))
					foreach (Component c in g.components.ToArray ())
						EngineLoop.Activate (c);
			return wanted == null ? root : (Object)map [wanted];
		}

		static GameObject CreateCopy (GameObject from, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var to = new GameObject (from.name);
			to.activeSelfFlag = from.activeSelfFlag;
			to.tag = from.tag;
			map [from] = to;
			map [from.transform] = to.transform;
			Transform ft = from.transform, tt = to.transform;
			tt.localPosition = ft.localPosition;
			tt.localRotation = ft.localRotation;
			tt.localScale = ft.localScale;
			if (ft is RectTransform fr && tt is RectTransform tr) {
				tr.sizeDelta = fr.sizeDelta;
				tr.pivot = fr.pivot;
			}
			if (parent != null) {
				tt.parentTransform = parent;
				parent.children.Add (tt);
			}
			foreach (Component c in from.components) {
				if (c is Transform || c.destroyed)
					continue;
				Component copy = to.AddComponentInternal (c.GetType (), false, true);
				map [c] = copy;
				pairs.Add ((c, copy));
			}
			foreach (Transform child in from.transform.children)
				CreateCopy (child.gameObject, tt, map, pairs);
			return to;
		}

		/// <summary>Copies the fields declared by the type and its bases (below the engine's base
		/// classes): all of them for engine types, the serialized ones for the game's.</summary>
		static void CopyFields (object from, object to, Type type, Dictionary<object, object> map, int nesting)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType) {
				bool engine = Serialized.IsEngineType (t);
				IEnumerable<FieldInfo> fields = engine ? t.GetFields (Declared) : Serialized.Fields (t);
				foreach (FieldInfo f in fields) {
					if (f.DeclaringType != t || f.IsStatic || f.IsLiteral)
						continue;
					object value = CopyValue (f.GetValue (from), engine, map, nesting);
					if (value != Skip)
						f.SetValue (to, value);
				}
			}
		}

		static object CopyValue (object value, bool engine, Dictionary<object, object> map, int nesting)
		{
			if (value == null)
				return null;
			object mapped;
			if (value is Object o)
				return map.TryGetValue (o, out mapped) ? mapped : o;
			Type t = value.GetType ();
			// A listener wired to a script inside the tree (a prefab's button) calls the copy's script.
			if (value is Delegate d && d.Target is Object target && map.TryGetValue (target, out mapped))
				return Delegate.CreateDelegate (t, mapped, d.Method);
			if (t.IsValueType || value is string || value is Delegate || value is Type)
				return value;
			if (map.TryGetValue (value, out mapped))
				return mapped;
			if (nesting >= MaxNesting)
				return engine ? value : Skip;
			if (value is Array array && t.GetArrayRank () == 1) {
				Array copy = Array.CreateInstance (t.GetElementType (), array.Length);
				map [value] = copy;
				for (int i = 0; i < array.Length; i++) {
					object e = CopyValue (array.GetValue (i), engine, map, nesting + 1);
					copy.SetValue (e == Skip ? null : e, i);
				}
				return copy;
			}
			if (Serialized.IsList (t)) {
				var copy = (IList)Activator.CreateInstance (t);
				map [value] = copy;
				foreach (object item in (IList)value) {
					object e = CopyValue (item, engine, map, nesting + 1);
					copy.Add (e == Skip ? null : e);
				}
				return copy;
			}
			if (Serialized.IsEngineType (t) || Serialized.IsCustomSerializable (t))
				return CopyObject (value, map, nesting + 1);
			return engine ? value : Skip;
		}

		static object CopyObject (object value, Dictionary<object, object> map, int nesting)
		{
			Type t = value.GetType ();
			object copy;
			try {
				copy = Activator.CreateInstance (t, true);
			} catch (MissingMethodException) {
				copy = RuntimeHelpers.GetUninitializedObject (t);
			}
			map [value] = copy;
			if (value is Object)
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields (Declared))
						if (!f.IsStatic && !f.IsLiteral && f.DeclaringType == b)
							f.SetValue (copy, f.GetValue (value));
			CopyFields (value, copy, t, map, nesting);
			return copy;
		}
	}
}
