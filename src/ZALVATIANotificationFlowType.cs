/// <summary>
/// The points in the game's flow that may ask for notification permission; each value is the
/// dialog ask ID, so each point asks at most once per device.
/// </summary>
public static class ZALVATIANotificationFlowType
{
	public const int OnBoarding = 1;
}
