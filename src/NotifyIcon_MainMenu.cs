/// <summary>
/// Badge counter for the home button: one while the build menu has something new to build.
/// </summary>
public sealed class NotifyIcon_MainMenu
{
	public static int GetNotifyCount()
	{
		return MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotification() ? 1 : 0;
	}
}
