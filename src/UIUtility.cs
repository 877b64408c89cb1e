using UnityEngine;

/// <summary>
/// Conversions between layout units and pixels, and the rectangles elements cover on screen.
/// </summary>
public static class UIUtility
{
	/// <summary>
	/// Layout units to pixels: multiplied by UIManager.DefinitionScalar.
	/// </summary>
	public static float AdjustForDefinition(float value)
	{
		return value * UIManager.DefinitionScalar;
	}

	/// <summary>
	/// Layout units to whole pixels, rounded.
	/// </summary>
	public static int AdjustForDefinition(int value)
	{
		return Mathf.RoundToInt(value * UIManager.DefinitionScalar);
	}

	public static Size AdjustForDefinition(Size size)
	{
		return new Size(AdjustForDefinition(size.width), AdjustForDefinition(size.height));
	}

	public static RectOffset AdjustForDefinition(RectOffset offset)
	{
		return new RectOffset(AdjustForDefinition(offset.left), AdjustForDefinition(offset.right),
			AdjustForDefinition(offset.top), AdjustForDefinition(offset.bottom));
	}

	/// <summary>
	/// The rectangle the element covers in its root's space, in pixels, with its render transform
	/// and those of its ancestors applied: x and y are the top-left corner with y down, and the
	/// height is measured upward, so it is negative unless the element is flipped.
	/// </summary>
	public static Rect CalculateRenderRect(UIElement element)
	{
		return element.CalculateRenderRect();
	}

	/// <summary>
	/// As CalculateRenderRect, leaving out the element's own rotation and scale.
	/// </summary>
	public static Rect CalculateRenderRectNoTransform(UIElement element)
	{
		return element.CalculateRenderRect(false);
	}
}
