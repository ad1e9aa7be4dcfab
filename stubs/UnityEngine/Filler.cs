// Part of the engine stand-in (no Unity counterpart): what a saved scene does for serialized
// fields. Serialized: public or [SerializeField] instance fields of the game's scripts (not static,
// readonly or [NonSerialized]) of a type Unity serializes. Filler:
//  - FillValues (every AddComponent): a null string becomes "", a null array or List<T> an empty
//    one, a null [Serializable] class field a new instance, as Unity never leaves them null;
//  - FillScene (after a scene builder has run): also every null reference to a GameObject or
//    Transform becomes a new active child object named after the field; to another of the game's
//    component types, that scene's object of the type (for a prefab: one inside the prefab) if there is one, else a
//    new child object named after the field carrying a new one (abstract types are skipped); to an
//    engine component (Text, Image, Button...), always a new child of its own. New
//    components are filled in turn, to a depth of 3. [HideInInspector] fields get values only, and
//    so do the fields named in EngineLoop.LeaveNull (a reference the inspector left at None).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialized
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static bool IsEngineType (Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		/// <summary>The game's serialized fields of the type and its bases, up to the engine's types.</summary>
		internal static IEnumerable<FieldInfo> Fields (Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && !IsEngineType (t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields (Declared))
					if (IsSerializedField (f))
						yield return f;
		}

		static bool IsSerializedField (FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined (typeof(SerializeField), false))
				return false;
			return IsSerializableType (f.FieldType);
		}

		/// <summary>A [Serializable] class or struct of the game (or of a plugin): not the system's.</summary>
		internal static bool IsCustomSerializable (Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t.IsArray || t.IsGenericType || t.IsAbstract || typeof(Delegate).IsAssignableFrom (t))
				return false;
			if (typeof(Object).IsAssignableFrom (t))
				return false;
			string ns = t.Namespace ?? "";
			if (t.Assembly == typeof(object).Assembly || ns == "System" || ns.StartsWith ("System."))
				return false;
			return t.IsSerializable || (IsEngineType (t) && t.IsValueType);
		}

		static bool IsElementType (Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom (t) || IsCustomSerializable (t);
		}

		internal static bool IsList (Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition () == typeof(List<>);
		}

		internal static bool IsSerializableType (Type t)
		{
			if (IsElementType (t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank () == 1 && IsElementType (t.GetElementType ());
			return IsList (t) && IsElementType (t.GetGenericArguments () [0]);
		}
	}

	internal static class Filler
	{
		const int MaxDepth = 3;
		const int MaxNesting = 8;
		static readonly List<(Type type, string field)> leaveNull = new List<(Type, string)> ();

		internal static void LeaveNull (Type type, string[] fields)
		{
			foreach (string f in fields)
				leaveNull.Add ((type, f));
		}

		static bool LeftNull (Type type, string field)
		{
			foreach (var (t, f) in leaveNull)
				if (f == field && t.IsAssignableFrom (type))
					return true;
			return false;
		}

		/// <summary>Values only, on a component just added.</summary>
		internal static void FillValues (Component c)
		{
			Fill (c, c, false, 0, 0, null, null);
		}

		/// <summary>References and values, on every component of what a scene builder made.</summary>
		internal static void FillScene (List<GameObject> built)
		{
			var work = new Queue<(Component c, int depth)> ();
			foreach (GameObject go in built.ToArray ())
				if (!go.destroyed)
					foreach (Component c in go.components.ToArray ())
						work.Enqueue ((c, 0));
			while (work.Count > 0) {
				var (c, depth) = work.Dequeue ();
				if (!c.destroyed)
					Fill (c, c, true, depth, 0, built, work);
			}
		}

		static void Fill (object target, Component owner, bool references, int depth, int nesting,
			List<GameObject> built, Queue<(Component, int)> work)
		{
			if (nesting > MaxNesting)
				return;
			foreach (FieldInfo f in Serialized.Fields (target.GetType ())) {
				object value = f.GetValue (target);
				if (!ReferenceEquals (value, null))
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue (target, "");
				else if (t.IsArray)
					f.SetValue (target, Array.CreateInstance (t.GetElementType (), 0));
				else if (Serialized.IsList (t))
					f.SetValue (target, Activator.CreateInstance (t));
				else if (Serialized.IsCustomSerializable (t)) {
					if (t.IsValueType || t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
						continue;
					object made = Activator.CreateInstance (t, true);
					f.SetValue (target, made);
					Fill (made, owner, references, depth, nesting + 1, built, work);
				} else if (references && typeof(Object).IsAssignableFrom (t) && !f.IsDefined (typeof(HideInInspector), false)
					&& !LeftNull (target.GetType (), f.Name)) {
					Object reference = Reference (t, f.Name, owner, depth, built, work);
					if (reference != null)
						f.SetValue (target, reference);
				}
			}
		}

		static Object Reference (Type t, string fieldName, Component owner, int depth,
			List<GameObject> built, Queue<(Component, int)> work)
		{
			GameObject ownerGo = owner.gameObject;
			if (t == typeof(GameObject))
				return Child (fieldName, ownerGo);
			if (typeof(Transform).IsAssignableFrom (t))
				return Child (fieldName, ownerGo).transform;
			if (!typeof(Component).IsAssignableFrom (t))
				return null;
			IEnumerable<GameObject> scope = Serialized.IsEngineType (t) ? new GameObject[0] : ownerGo.isPrefab
				? ownerGo.transform.root.gameObject.Subtree (true)
				: built.Where (g => !g.destroyed && !g.isPrefab);
			foreach (GameObject g in scope.ToArray ())
				foreach (Component c in g.components)
					if (t.IsInstanceOfType (c) && !c.destroyed)
						return c;
			if (t.IsAbstract || depth >= MaxDepth)
				return null;
			GameObject child = Child (fieldName, ownerGo);
			Component made = child.AddComponentInternal (t, true);
			foreach (Component c in child.components)
				if (!(c is Transform))
					work.Enqueue ((c, depth + 1));
			return made;
		}

		static GameObject Child (string name, GameObject parent)
		{
			var child = new GameObject (name);
			child.isPrefab = parent.isPrefab;
			child.transform.SetParent (parent.transform, false);
			return child;
		}
	}
}
