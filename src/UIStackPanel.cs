using UnityEngine;

/// <summary>
/// Lays its children out one after another, top to bottom or left to right, each at its desired
/// length along the stack and the panel's full breadth across it.
/// </summary>
public class UIStackPanel : UIElement
{
	public enum OrientationType
	{
		Vertical,
		Horizontal
	}

	[SerializeField] protected OrientationType orientation = OrientationType.Vertical;

	protected override Size MeasureOverride(Size constraintSize)
	{
		bool vertical = orientation == OrientationType.Vertical;
		Size available = vertical ? new Size(constraintSize.width, float.PositiveInfinity) : new Size(float.PositiveInfinity, constraintSize.height);
		Size size = new Size();
		foreach (UIElement child in LayoutChildren())
		{
			child.Measure(available);
			if (vertical)
			{
				size.width = Mathf.Max(size.width, child.DesiredSize.width);
				size.height += child.DesiredSize.height;
			}
			else
			{
				size.width += child.DesiredSize.width;
				size.height = Mathf.Max(size.height, child.DesiredSize.height);
			}
		}
		return size;
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		bool vertical = orientation == OrientationType.Vertical;
		float position = 0f;
		foreach (UIElement child in LayoutChildren())
		{
			if (vertical)
			{
				child.Arrange(new Rect(0f, position, finalSize.width, child.DesiredSize.height));
				position += child.DesiredSize.height;
			}
			else
			{
				child.Arrange(new Rect(position, 0f, child.DesiredSize.width, finalSize.height));
				position += child.DesiredSize.width;
			}
		}
		return finalSize;
	}
}
