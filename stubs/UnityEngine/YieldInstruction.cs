// Stand-in for Unity's yield instructions: YieldInstruction (the base of what a coroutine may
// yield), WaitForSeconds (scaled game time) and WaitForEndOfFrame (after LateUpdate).
namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
