/// <summary>
/// A texture layered over a character texture; its blend mode says how the layer combines with
/// what lies beneath.
/// </summary>
public sealed class TextureLayer
{
	public enum BlendMode
	{
		Normal
	}
}
