// Stand-in for Unity's Time, on the virtual clock of the frame loop (EngineLoop.Step a frame).
// time and deltaTime are scaled by timeScale; inside FixedUpdate deltaTime is fixedDeltaTime.
namespace UnityEngine
{
	public static class Time
	{
		internal static double timeD;
		internal static double unscaledTimeD;

		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }

		public static float time {
			get { return (float)timeD; }
		}

		public static float unscaledTime {
			get { return (float)unscaledTimeD; }
		}

		internal static void Reset ()
		{
			timeD = 0;
			unscaledTimeD = 0;
			deltaTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
