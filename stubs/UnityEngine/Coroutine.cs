// Stand-in for Unity's Coroutine, and the runner that steps coroutines on the frame loop. A
// coroutine runs at once up to its first yield; afterwards it resumes, once a frame at most, when
// what it yielded is over: null (the next frame), WaitForSeconds (scaled game time),
// WaitForEndOfFrame, a CustomYieldInstruction (keepWaiting false), an AsyncOperation or any object
// with a bool isDone (true), another Coroutine (finished), or a nested IEnumerator (run inline,
// its first step at once). It stops when its MonoBehaviour is destroyed or its object deactivated,
// and on an exception, which is logged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator> ();
		internal object waitingOn;
		internal int yieldFrame;
		internal double due;
		internal bool finished;

		internal Coroutine ()
		{
		}
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> all = new List<Coroutine> ();

		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException ("StartCoroutine: routine is null");
			GameObject go = owner.gameObject;
			if (owner.destroyed || go == null || go.isPrefab || !go.activeInHierarchy) {
				Debug.LogError ("Coroutine couldn't be started because the game object '" + (go == null ? "" : go.name) + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine };
			co.stack.Push (routine);
			all.Add (co);
			Run (co);
			return co;
		}

		internal static void Stop (MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in all)
				if (co.owner == owner && ReferenceEquals (co.root, routine))
					co.finished = true;
		}

		internal static void StopAll (MonoBehaviour owner)
		{
			foreach (Coroutine co in all)
				if (ReferenceEquals (co.owner, owner))
					co.finished = true;
		}

		/// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
		static void Run (Coroutine co)
		{
			while (!co.finished) {
				if (co.owner.destroyed) {
					co.finished = true;
					return;
				}
				IEnumerator top = co.stack.Peek ();
				bool moved;
				try {
					moved = top.MoveNext ();
				} catch (Exception e) {
					Debug.LogException (e);
					co.finished = true;
					return;
				}
				if (!moved) {
					co.stack.Pop ();
					if (co.stack.Count == 0)
						co.finished = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) {
					co.stack.Push (nested);
					continue;
				}
				co.waitingOn = y;
				co.yieldFrame = Time.frameCount;
				if (y is WaitForSeconds w)
					co.due = Time.timeD + w.seconds;
				return;
			}
		}

		static bool Ready (Coroutine co, bool endOfFrame)
		{
			object y = co.waitingOn;
			if (y is WaitForEndOfFrame)
				return endOfFrame && Time.frameCount >= co.yieldFrame;
			if (endOfFrame || Time.frameCount <= co.yieldFrame)
				return false;
			switch (y) {
			case null:
				return true;
			case WaitForSeconds _:
				return Time.timeD >= co.due - 1e-6;
			case Coroutine other:
				return other.finished;
			case CustomYieldInstruction custom:
				return !custom.keepWaiting;
			case AsyncOperation op:
				return op.isDone;
			}
			PropertyInfo isDone = y.GetType ().GetProperty ("isDone", BindingFlags.Public | BindingFlags.Instance);
			if (isDone != null && isDone.PropertyType == typeof(bool))
				return (bool)isDone.GetValue (y);
			return true;
		}

		/// <summary>One pass over the running coroutines: the main pass after Update, or the
		/// end-of-frame pass after LateUpdate.</summary>
		internal static void Step (bool endOfFrame)
		{
			foreach (Coroutine co in all.ToArray ()) {
				if (co.finished)
					continue;
				bool ready;
				try {
					ready = Ready (co, endOfFrame);
				} catch (Exception e) {
					Debug.LogException (e);
					co.finished = true;
					continue;
				}
				if (ready)
					Run (co);
			}
			all.RemoveAll (co => co.finished);
		}

		internal static void StopFor (Behaviour b)
		{
			foreach (Coroutine co in all)
				if (ReferenceEquals (co.owner, b))
					co.finished = true;
		}
	}
}
