namespace ZALVATIASystem.Text
{
	/// <summary>
	/// The text encodings the game uses.
	/// </summary>
	public static class Encoding
	{
		public static System.Text.Encoding ASCII
		{
			get { return System.Text.Encoding.ASCII; }
		}

		public static System.Text.Encoding Unicode
		{
			get { return System.Text.Encoding.Unicode; }
		}
	}
}
