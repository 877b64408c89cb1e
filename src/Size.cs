using System;

/// <summary>
/// A width and height in pixels, used by the UI layout for desired, available and rendered sizes.
/// Either value may be infinity when a panel offers unbounded space.
/// </summary>
[Serializable]
public struct Size
{
	public float width;
	public float height;

	public Size(float width, float height)
	{
		this.width = width;
		this.height = height;
	}

	public static bool operator ==(Size a, Size b)
	{
		return a.width == b.width && a.height == b.height;
	}

	public static bool operator !=(Size a, Size b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Size && this == (Size)obj;
	}

	public override int GetHashCode()
	{
		return width.GetHashCode() ^ (height.GetHashCode() << 2);
	}

	public override string ToString()
	{
		return string.Format("({0}, {1})", width, height);
	}
}
