// Stand-in for Unity's Transform: the parent/children hierarchy of GameObjects and their position,
// rotation and scale as plain values (world values derive from the parents' ones). Iterating a
// Transform yields its children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform> ();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		protected Transform ()
		{
		}

		public Transform parent {
			get { return parentTransform; }
			set { SetParent (value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentTransform != null)
					t = t.parentTransform;
				return t;
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild (int index)
		{
			return children [index];
		}

		public void SetParent (Transform parent)
		{
			SetParent (parent, true);
		}

		/// <summary>Moves this object under the new parent (null: to the root). Activation changes
		/// that follow from the new parent's state run OnEnable/OnDisable as SetActive does.</summary>
		public void SetParent (Transform parent, bool worldPositionStays)
		{
			if (parent == this)
				return;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			List<GameObject> before = wasActive ? gameObject.Subtree (false) : null;
			if (parentTransform != null)
				parentTransform.children.Remove (this);
			parentTransform = parent;
			if (parent != null)
				parent.children.Add (this);
			if (worldPositionStays) {
				rotation = wr;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3 (Div (ws.x, ps.x), Div (ws.y, ps.y), Div (ws.z, ps.z));
				position = wp;
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive && !isActive)
				foreach (GameObject go in before)
					EngineLoop.Deactivated (go);
			else if (!wasActive && isActive)
				foreach (GameObject go in gameObject.Subtree (false))
					foreach (Component c in go.components.ToArray ())
						EngineLoop.Activate (c);
		}

		static float Div (float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint (localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint (value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse (parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale {
			// The parents' scales are multiplied axis by axis, and rotation is not taken into
			// account. Unity's lossyScale does account for rotated parents, so the values can
			// differ there.
			get { return parentTransform == null ? localScale : Vector3.Scale (parentTransform.lossyScale, localScale); }
		}

		internal Vector3 TransformPoint (Vector3 p)
		{
			// Unity applies the full parent matrix. When nested parents are both rotated and
			// scaled unevenly, building the point from position, rotation and scale one after
			// another can place it somewhere else.
			return position + rotation * Vector3.Scale (lossyScale, p);
		}

		internal Vector3 InverseTransformPoint (Vector3 p)
		{
			Vector3 local = Quaternion.Inverse (rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3 (Div (local.x, s.x), Div (local.y, s.y), Div (local.z, s.z));
		}

		public void SetAsFirstSibling ()
		{
			SetSiblingIndex (0);
		}

		public void SetAsLastSibling ()
		{
			if (parentTransform != null)
				SetSiblingIndex (parentTransform.children.Count - 1);
		}

		void SetSiblingIndex (int index)
		{
			if (parentTransform == null)
				return;
			List<Transform> list = parentTransform.children;
			list.Remove (this);
			list.Insert (System.Math.Clamp (index, 0, list.Count), this);
		}

		/// <summary>The descendant at the given path of child names separated by '/', or null.</summary>
		public Transform Find (string path)
		{
			Transform t = this;
			foreach (string part in path.Split ('/')) {
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.gameObject.name == part) {
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator ()
		{
			return children.ToArray ().GetEnumerator ();
		}
	}
}
