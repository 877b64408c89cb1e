// Stand-in for UnityEngine.RectOffset (Unity engine): edge offsets of a rectangle (margins, borders).
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Offsets for the four edges of a rectangle, in pixels.
	/// </summary>
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
		}
	}
}
