/// <summary>
/// Settings for a local notification being drafted. Priority values are passed as the
/// notification's badge count: a low-priority notification shows no badge.
/// </summary>
public class NotificationDraft
{
	public static class Priority
	{
		public const int Low = 0;
	}
}
