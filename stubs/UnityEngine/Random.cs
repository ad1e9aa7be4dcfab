// Stand-in for Unity's Random: Range over ints excludes the upper bound, over floats includes it.
// InitState seeds it (tests use it for repeatable draws).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random ();

		public static void InitState (int seed)
		{
			rng = new System.Random (seed);
		}

		public static int Range (int min, int max)
		{
			return max <= min ? min : rng.Next (min, max);
		}

		public static float Range (float min, float max)
		{
			return min + (float)rng.NextDouble () * (max - min);
		}
	}
}
