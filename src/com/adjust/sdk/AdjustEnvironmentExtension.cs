/*
 * Maps Sandbox and Production to lowercase names; any other value gives "unknown".
 */
namespace com.adjust.sdk
{
	public static class AdjustEnvironmentExtension
	{
		public static string lowercaseToString(this AdjustEnvironment adjustEnvironment)
		{
			switch (adjustEnvironment)
			{
			case AdjustEnvironment.Sandbox:
				return "sandbox";
			case AdjustEnvironment.Production:
				return "production";
			default:
				return "unknown";
			}
		}
	}
}
