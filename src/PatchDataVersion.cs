/// <summary>
/// The patch data version the client was built for, written by the build script. Empty when the
/// build names none, so any patch transition in the version map is accepted.
/// </summary>
public static class PatchDataVersion
{
	public static readonly string Version = string.Empty;
}
