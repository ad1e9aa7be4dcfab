// Stand-in for Unity's GameObject: a named node of the scene carrying components, a tag, an active
// flag, and a transform (always a RectTransform here, so UI code that casts or asks for one finds
// it). AddComponent runs Awake and OnEnable at once when the object is active (deferred while a
// scene builder runs, see EngineLoop); SetActive runs OnEnable/OnDisable down the hierarchy;
// Find/FindGameObjectsWithTag look over active in-scene objects; SendMessage calls a method by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		[ThreadStatic] internal static GameObject constructing;

		internal readonly List<Component> components = new List<Component> ();
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad;
		internal bool isPrefab;
		internal bool dying;
		readonly Transform transformComponent;

		/// <summary>
		/// Any string is accepted as the tag here; in Unity, setting a tag that has not been
		/// defined in the Tag Manager throws.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject () : this ("New Game Object")
		{
		}

		public GameObject (string name)
		{
			this.name = name;
			GameObject previous = constructing;
			constructing = this;
			try {
				// In this stub every GameObject gets a RectTransform, even one made outside a UI;
				// in Unity a plain GameObject gets a plain Transform, and only UI objects get a
				// RectTransform.
				transformComponent = new RectTransform ();
			} finally {
				constructing = previous;
			}
			components.Add (transformComponent);
			EngineLoop.Register (this);
		}

		public Transform transform {
			get { return transformComponent; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy {
			get {
				if (destroyed)
					return false;
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
					if (!t.gameObject.activeSelfFlag)
						return false;
				return true;
			}
		}

		public void SetActive (bool value)
		{
			if (activeSelfFlag == value || destroyed)
				return;
			if (!value) {
				List<GameObject> wasActive = activeInHierarchy ? Subtree (false) : new List<GameObject> ();
				activeSelfFlag = false;
				foreach (GameObject go in wasActive)
					EngineLoop.Deactivated (go);
			} else {
				activeSelfFlag = true;
				if (activeInHierarchy)
					foreach (GameObject go in Subtree (false))
						foreach (Component c in go.components.ToArray ())
							EngineLoop.Activate (c);
			}
		}

		/// <summary>This object and its descendants, parents first; only active ones unless includeInactive.</summary>
		internal List<GameObject> Subtree (bool includeInactive)
		{
			var list = new List<GameObject> ();
			CollectSubtree (transformComponent, includeInactive, list);
			return list;
		}

		static void CollectSubtree (Transform t, bool includeInactive, List<GameObject> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
				return;
			list.Add (t.gameObject);
			foreach (Transform child in t.children.ToArray ())
				CollectSubtree (child, includeInactive, list);
		}

		public bool CompareTag (string tag)
		{
			return this.tag == tag;
		}

		// ---- components ----

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof(T));
		}

		public Component AddComponent (Type componentType)
		{
			return AddComponentInternal (componentType, true);
		}

		/// <summary>raw: no required components and no value filling (Instantiate copies values).</summary>
		internal Component AddComponentInternal (Type type, bool activate, bool raw = false)
		{
			if (typeof(Transform).IsAssignableFrom (type))
				return transformComponent;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom (type)) {
				Debug.LogError ("AddComponent: cannot add " + type.FullName + " to " + name);
				return null;
			}
			if (!raw)
				foreach (RequireComponent req in type.GetCustomAttributes (typeof(RequireComponent), true))
					foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
						if (needed != null && GetComponent (needed) == null)
							AddComponentInternal (needed, activate);
			Component c;
			GameObject previous = constructing;
			constructing = this;
			try {
				c = (Component)Activator.CreateInstance (type, true);
			} catch (TargetInvocationException e) {
				throw e.InnerException ?? e;
			} finally {
				constructing = previous;
			}
			c.gameObjectRef = this;
			components.Add (c);
			if (!raw)
				Filler.FillValues (c);
			EngineLoop.ComponentAdded (c, activate);
			return c;
		}

		public T GetComponent<T> ()
		{
			foreach (Component c in components)
				if (c is T t && !c.destroyed)
					return t;
			return default(T);
		}

		public Component GetComponent (Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType (c) && !c.destroyed)
					return c;
			return null;
		}

		public T[] GetComponents<T> ()
		{
			return components.Where (c => c is T && !c.destroyed).Cast<T> ().ToArray ();
		}

		public Component[] GetComponents (Type type)
		{
			return components.Where (c => type.IsInstanceOfType (c) && !c.destroyed).ToArray ();
		}

		public T GetComponentInChildren<T> ()
		{
			return GetComponentInChildren<T> (false);
		}

		public T GetComponentInChildren<T> (bool includeInactive)
		{
			foreach (GameObject go in Subtree (includeInactive)) {
				T found = go.GetComponent<T> ();
				if (found != null)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T> ()
		{
			return GetComponentsInChildren<T> (false);
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			return Subtree (includeInactive).SelectMany (go => go.GetComponents<T> ()).ToArray ();
		}

		// ---- messages ----

		public void SendMessage (string methodName)
		{
			SendMessage (methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			SendMessage (methodName, null, options);
		}

		public void SendMessage (string methodName, object value)
		{
			SendMessage (methodName, value, SendMessageOptions.RequireReceiver);
		}

		/// <summary>Calls the named method (any access level, with the value if it takes one) on every
		/// MonoBehaviour of this object; nothing on an inactive object.</summary>
		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in components.ToArray ()) {
				if (!(c is MonoBehaviour) || c.destroyed)
					continue;
				MethodInfo m = Magic.FindMessage (c.GetType (), methodName, value);
				if (m == null)
					continue;
				received = true;
				object[] args = m.GetParameters ().Length == 0 ? null : new[] { value };
				Magic.Call (c, m, args);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError ("SendMessage " + methodName + " has no receiver!");
		}

		// ---- lookups ----

		public static GameObject Find (string name)
		{
			return EngineLoop.AllObjects ().FirstOrDefault (go => go.name == name && go.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag (string tag)
		{
			// An undefined tag gives an empty array in this stub, since no tag list is checked; in
			// Unity, asking for an undefined tag throws.
			return EngineLoop.AllObjects ().Where (go => go.tag == tag && go.activeInHierarchy).ToArray ();
		}
	}
}
