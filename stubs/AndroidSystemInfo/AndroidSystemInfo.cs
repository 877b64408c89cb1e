// Stand-in for the AndroidSystemInfo plugin (Android's Build.DEVICE and Build.HARDWARE): this host is not
// an Android device, so both are null.
public static class AndroidSystemInfo
{
	public static string Device {
		get { return null; }
	}

	public static string Hardware {
		get { return null; }
	}
}
