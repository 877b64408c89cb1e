/// <summary>
/// Account keys of the third-party plugins, filled in per build; none are set in this source.
/// </summary>
public static class ZALVATIAPluginSettings
{
	public static string TwitterKey = string.Empty;
	public static string TwitterSecret = string.Empty;
	public static string FuseAndroidZoneID = string.Empty;
}
