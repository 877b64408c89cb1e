using UnityEngine;

/// <summary>
/// A named text style shared by UITextBlocks: the font and its size in layout units. Substitute
/// swaps the font of a style for another (a language's font), so every text using the style
/// changes at once.
/// </summary>
public sealed class UIFontStyle : ScriptableObject
{
	public UIFont font;
	public float size = 16f;

	/// <summary>
	/// The loaded style called name, or else the one of that name in Resources; null if neither.
	/// </summary>
	public static UIFontStyle Find(string name)
	{
		foreach (UIFontStyle style in Resources.FindObjectsOfTypeAll<UIFontStyle>())
		{
			if (style.name == name)
			{
				return style;
			}
		}
		return Resources.Load(name, typeof(UIFontStyle)) as UIFontStyle;
	}

	/// <summary>
	/// Gives target the font and size of source and lays out again the texts that use target.
	/// Nothing changes when either is missing.
	/// </summary>
	public static void Substitute(UIFontStyle target, UIFontStyle source)
	{
		if (target == null || source == null || target == source)
		{
			return;
		}
		target.font = source.font;
		target.size = source.size;
		foreach (UITextBlock textBlock in Resources.FindObjectsOfTypeAll<UITextBlock>())
		{
			if (textBlock.FontStyle == target)
			{
				textBlock.Invalidate(UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Mesh);
			}
		}
	}
}
