namespace ZALVATIASystem.IO
{
	/// <summary>
	/// The game's folder access, beside File.
	/// </summary>
	public static class Directory
	{
		public static void CreateDirectory(string path)
		{
			System.IO.Directory.CreateDirectory(path);
		}
	}
}
