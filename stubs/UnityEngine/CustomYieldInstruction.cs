// Stand-in for Unity's CustomYieldInstruction: a coroutine that yields one waits while keepWaiting
// is true (checked once a frame); and WaitUntil, which waits until its condition holds.
using System;
using System.Collections;

namespace UnityEngine
{
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current {
			get { return null; }
		}

		public bool MoveNext ()
		{
			return keepWaiting;
		}

		public virtual void Reset ()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil (Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting {
			get { return !predicate (); }
		}
	}
}
