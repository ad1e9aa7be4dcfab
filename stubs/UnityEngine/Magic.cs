// Part of the engine stand-in (no Unity counterpart): finds a script's magic methods and message
// receivers by name on its concrete type and its bases, any access level, and calls them the way
// the player does: an exception is logged and the loop goes on; a method returning IEnumerator
// (e.g. `IEnumerator Start()`) runs as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Magic
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo> ();

		/// <summary>The most derived method of that name with that many parameters, or null.</summary>
		internal static MethodInfo Find (Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			MethodInfo found;
			lock (cache) {
				if (cache.TryGetValue (key, out found))
					return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods (Declared))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters ().Length == parameterCount) {
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			lock (cache)
				cache [key] = found;
			return found;
		}

		/// <summary>A receiver for SendMessage: with one parameter that accepts the value, else none.</summary>
		internal static MethodInfo FindMessage (Type type, string name, object value)
		{
			MethodInfo one = Find (type, name, 1);
			if (one != null && (value == null ? !one.GetParameters () [0].ParameterType.IsValueType : one.GetParameters () [0].ParameterType.IsInstanceOfType (value)))
				return one;
			return Find (type, name, 0);
		}

		internal static bool Has (Behaviour b, string name)
		{
			return Find (b.GetType (), name, 0) != null;
		}

		/// <summary>Calls a parameterless magic method if the script has one.</summary>
		internal static void Send (Behaviour b, string name)
		{
			MethodInfo m = Find (b.GetType (), name, 0);
			if (m != null)
				Call (b, m, null);
		}

		internal static void Call (object target, MethodInfo m, object[] args)
		{
			try {
				object result = m.Invoke (target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb)
					mb.StartCoroutine (routine);
			} catch (TargetInvocationException e) {
				Debug.LogException (e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException (e);
			}
		}
	}
}
