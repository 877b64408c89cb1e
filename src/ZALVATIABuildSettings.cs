/// <summary>
/// Settings fixed when the app is built.
/// </summary>
public static class ZALVATIABuildSettings
{
	/// <summary>
	/// Whether the Android build ships its content in APK expansion (.obb) files; this build does not.
	/// </summary>
	public static bool UseAPKExpansionFiles = false;
}
