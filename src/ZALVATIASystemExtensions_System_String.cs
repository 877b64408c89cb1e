/// <summary>
/// String helpers that must give the same answer on every runtime and machine.
/// </summary>
public static class ZALVATIASystemExtensions_System_String
{
	/// <summary>
	/// The string hash of the Mono runtime (h = h * 31 + c over the characters), which unlike
	/// string.GetHashCode is the same on every run and machine, so it can seed random draws.
	/// </summary>
	public static int GetHashCodeMonoMethod(this string s)
	{
		int h = 0;
		unchecked
		{
			foreach (char c in s)
			{
				h = (h << 5) - h + c;
			}
		}
		return h;
	}
}
