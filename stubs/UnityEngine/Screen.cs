// Stand-in for Unity's Screen and SleepTimeout: a landscape 16:9 phone screen of fixed size; the
// sleep setting is a plain value.
namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width {
			get { return 1920; }
		}

		public static int height {
			get { return 1080; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
