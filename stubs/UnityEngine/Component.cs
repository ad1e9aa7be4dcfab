// Stand-in for Unity's Component: something attached to a GameObject. It knows its gameObject and
// transform, shares the object's name and tag, and forwards GetComponent and SendMessage to it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		protected Component ()
		{
			gameObjectRef = GameObject.constructing;
		}

		public GameObject gameObject {
			get { return gameObjectRef; }
		}

		public Transform transform {
			get { return gameObjectRef == null ? null : gameObjectRef.transform; }
		}

		public override string name {
			get { return gameObjectRef == null ? base.name : gameObjectRef.name; }
			set {
				if (gameObjectRef == null)
					base.name = value;
				else
					gameObjectRef.name = value;
			}
		}

		public string tag {
			get { return gameObjectRef.tag; }
			set { gameObjectRef.tag = value; }
		}

		public bool CompareTag (string tag)
		{
			return gameObjectRef.CompareTag (tag);
		}

		public T GetComponent<T> ()
		{
			return gameObjectRef.GetComponent<T> ();
		}

		public Component GetComponent (Type type)
		{
			return gameObjectRef.GetComponent (type);
		}

		public T[] GetComponents<T> ()
		{
			return gameObjectRef.GetComponents<T> ();
		}

		public Component[] GetComponents (Type type)
		{
			return gameObjectRef.GetComponents (type);
		}

		public T GetComponentInChildren<T> ()
		{
			return gameObjectRef.GetComponentInChildren<T> ();
		}

		public T GetComponentInChildren<T> (bool includeInactive)
		{
			return gameObjectRef.GetComponentInChildren<T> (includeInactive);
		}

		public T[] GetComponentsInChildren<T> ()
		{
			return gameObjectRef.GetComponentsInChildren<T> ();
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			return gameObjectRef.GetComponentsInChildren<T> (includeInactive);
		}

		public void SendMessage (string methodName)
		{
			gameObjectRef.SendMessage (methodName);
		}

		public void SendMessage (string methodName, object value)
		{
			gameObjectRef.SendMessage (methodName, value);
		}

		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			gameObjectRef.SendMessage (methodName, value, options);
		}
	}
}
