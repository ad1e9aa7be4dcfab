// Stand-in for Unity's MonoBehaviour: the base of the game's scripts. The engine loop finds the
// magic methods (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
// OnApplicationQuit, OnApplicationPause, OnLevelWasLoaded) by name on the concrete type, any
// access level. Coroutines run their first step at once and then on the frame loop; Invoke calls
// a method by name after a delay in game time.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			return Coroutines.Start (this, routine);
		}

		public void StopCoroutine (Coroutine routine)
		{
			if (routine != null)
				routine.finished = true;
		}

		public void StopCoroutine (IEnumerator routine)
		{
			Coroutines.Stop (this, routine);
		}

		public void StopAllCoroutines ()
		{
			Coroutines.StopAll (this);
		}

		public void Invoke (string methodName, float time)
		{
			EngineLoop.ScheduleInvoke (this, methodName, time);
		}
	}
}
