// Stand-in for UnityEngine.Screen and UnityEngine.SleepTimeout (Unity engine): the screen of a
// phone held in landscape, 1280x720 pixels; the sleep setting is kept.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width {
			get { return 1280; }
		}

		public static int height {
			get { return 720; }
		}

		// Seconds of no input before the screen dims, or a SleepTimeout value.
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
