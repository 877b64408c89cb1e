namespace ZALVATIASystem.IO
{
	/// <summary>
	/// The game's file access, one place for every platform's file calls.
	/// </summary>
	public static class File
	{
		public static bool Exists(string path)
		{
			return System.IO.File.Exists(path);
		}

		public static void Delete(string path)
		{
			System.IO.File.Delete(path);
		}

		public static byte[] ReadAllBytes(string path)
		{
			return System.IO.File.ReadAllBytes(path);
		}

		public static void WriteAllBytes(string path, byte[] bytes)
		{
			System.IO.File.WriteAllBytes(path, bytes);
		}

		public static string ReadAllText(string path)
		{
			return System.IO.File.ReadAllText(path);
		}

		public static void WriteAllText(string path, string contents)
		{
			System.IO.File.WriteAllText(path, contents);
		}
	}
}
