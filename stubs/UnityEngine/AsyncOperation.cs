// Stand-in for Unity's AsyncOperation: something a coroutine can wait on until isDone. Scene loads
// return one; allowSceneActivation = false holds the load back (progress stays at 0.9) until set
// true. Derived operations (e.g. web requests) override isDone/progress or call SetDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool done;
		float progressValue;

		public bool allowSceneActivation { get; set; } = true;

		public virtual bool isDone {
			get { return done; }
		}

		public virtual float progress {
			get { return done ? 1f : progressValue; }
		}

		protected internal void SetDone ()
		{
			done = true;
		}

		protected internal void SetProgress (float value)
		{
			progressValue = value;
		}
	}
}
