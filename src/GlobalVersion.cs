/// <summary>
/// Holds the build version string as one shared read-only value.
/// </summary>
public static class GlobalVersion
{
	public static readonly string Version = "44829";
}
