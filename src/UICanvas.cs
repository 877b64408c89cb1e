using UnityEngine;

/// <summary>
/// Places each child at its desired size at the canvas's top-left corner, so children are
/// positioned by their Offset alone. The canvas itself asks for no space.
/// </summary>
public class UICanvas : UIElement
{
	protected override Size MeasureOverride(Size constraintSize)
	{
		foreach (UIElement child in LayoutChildren())
		{
			child.Measure(new Size(float.PositiveInfinity, float.PositiveInfinity));
		}
		return new Size();
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		foreach (UIElement child in LayoutChildren())
		{
			child.Arrange(new Rect(0f, 0f, child.DesiredSize.width, child.DesiredSize.height));
		}
		return finalSize;
	}
}
